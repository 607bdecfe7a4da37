/*
 * Holds popup appearance and content settings as plain settable properties, with every default
 * applied when an instance is constructed. PopupModel groups settings for a header, icons, a
 * message, a content area and three ButtonPopUp slots.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace tougou_core.Views.MasterPageView {
     /// <summary>
     /// Describes one popup button; Visible starts false, so a button stays hidden until a caller
     /// turns it on and supplies Text and Command.
     /// </summary>
     public class ButtonPopUp {
          public string Text { get; set; }
          public Command Command { get; set; }

          public bool Visible { get; set; } = false;
          public int Height { get; set; } = 25;
          public int Width { get; set; } = 60;
          public Thickness ButtonPadding { get; set; } = new Thickness(10, 10, 10, 10);
          /// <summary>
          /// Same hex value as PopupModel.HeaderBackground, so buttons match the header unless
          /// either is changed.
          /// </summary>
          public Color Background { get; set; } = Color.FromHex( "002e4d" );
          public Color TextColor { get; set; } = Color.White;
          /// <summary>
          /// Resolved through Device.GetNamedSize each time an instance is created, so the size
          /// follows the running platform's default button text size.
          /// </summary>
          public double FontSize { get; set; } = Device.GetNamedSize( NamedSize.Default, typeof( Button ) );

     }

    public class PopupModel {

          public string Notice { get; set; }
          public string Message { get; set; }

          //POPUP FIELDS

          public int PopUpMaxHeight { get; set; } = 400;
          /// <summary>
          /// Together with PopUpMaxHeight this gives a 170 to 400 height range; nothing here checks
          /// that the minimum stays below the maximum.
          /// </summary>
          public int PopUpMinHeight { get; set; } = 170;
          public int PopUpWidth { get; set; } = 270;
          public Color PopUpBackground { get; set; } = Color.White;

          //HEADER FIELDS
          public bool ShowHeader { get; set; } = true;
          public Color HeaderBackground { get; set; } = Color.FromHex( "002e4d" );
          public Color NoticeColor { get; set; } = Color.White;
          public LayoutOptions NoticeHorizontal { get; set; } = LayoutOptions.CenterAndExpand;
          public double NoticeFontSize { get; set; } = Device.GetNamedSize( NamedSize.Medium, typeof( Label ) );
          public Thickness NoticePadding { get; set; } = new Thickness( 5, 5, 5, 5 );

          //PLUS ICON FIELDS
          public string Icon { get; set; } = "checkedicon.png";
          public int IconHeight { get; set; } = 20;
          /// <summary>
          /// Icon and IconClose hold image names only; both ShowIcon and ShowIconClose default to
          /// false.
          /// </summary>
          public bool ShowIcon { get; set; } = false;
          public Thickness IconPadding { get; set; } = new Thickness( 5, 5, 0, 5 );

          public TextAlignment XAlign { get; set; } = TextAlignment.Center;

          //Close ICON FIELDS
          public string IconClose { get; set; } = "menu_btn_close.png";
          public int IconCloseHeight { get; set; } = 20;
          public bool ShowIconClose { get; set; } = false;
          public Thickness IconClosePadding { get; set; } = new Thickness( 0, 5, 5, 5 );


          //MESSAGE FIELDS
          public bool ShowMessage { get; set; } = true;
          public double MessageFontSize { get; set; } = Device.GetNamedSize( NamedSize.Default, typeof( Label ));
          public LayoutOptions MessageHorizontal { get; set; } = LayoutOptions.CenterAndExpand;
          public LayoutOptions MessageVertical { get; set; } = LayoutOptions.CenterAndExpand;
          public Thickness MessagePadding { get; set; } = new Thickness( 10, 15, 10, 5 );


          //CONTENT FIELDS
          public bool ShowContent { get; set; } = false;
          public LayoutOptions ContentHorizontal { get; set; } = LayoutOptions.CenterAndExpand;
          public LayoutOptions ContentVertical { get; set; } = LayoutOptions.CenterAndExpand;
          public Thickness ContentPadding { get; set; } = new Thickness( 10, 15, 10, 5 );

          //BUTTON FIELDS
          public ButtonPopUp ButtonLeft { get; set; } = new ButtonPopUp();
          public ButtonPopUp ButtonCenter { get; set; } = new ButtonPopUp();
          public ButtonPopUp ButtonRight { get; set; } = new ButtonPopUp();

     }

}
