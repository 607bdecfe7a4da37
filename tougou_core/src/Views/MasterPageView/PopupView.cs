/*
 * Shows one popup at a time over a page's root AbsoluteLayout, using only static state. The public
 * constructor just records that layout as the host. OpenPopups builds a private instance from the
 * static Popup model, adds it to the host and returns a task that ClosePopups completes.
 * ClosePopups removes the popup from whichever layout holds it, so it still closes after a later
 * page has become the host. Popup and a host must be set before OpenPopups is called.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace tougou_core.Views.MasterPageView
{
    /// <summary>
    /// The app's popup dialog. A page hands its root AbsoluteLayout to the constructor, and the
    /// popup of Popup opens over the page that did so last.
    /// </summary>
    public class PopupView : ContentView
    {
        /// <summary>
        /// Replaced by each page constructor; OpenPopups adds to whichever host is current.
        /// </summary>
        static AbsoluteLayout host;
        static PopupView shown;
        /// <summary>
        /// OpenPopups first completes the previous task, then replaces it, so a caller awaiting an
        /// earlier popup resumes when that popup is replaced.
        /// </summary>
        static TaskCompletionSource<bool> closed;

        public static PopupModel Popup { get; set; }

        public PopupView(AbsoluteLayout layout)
        {
            host = layout;
        }

        PopupView(PopupModel model, bool closeOnBackgroundTap)
        {
            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
            // Buttons keep left, center, right order; a null or hidden one is skipped, so the row
            // can be empty.
            foreach (var button in new[] { model.ButtonLeft, model.ButtonCenter, model.ButtonRight })
            {
                if (button != null && button.Visible)
                {
                    buttons.Children.Add(new Button
                    {
                        Text = button.Text,
                        Command = button.Command,
                        BackgroundColor = button.Background,
                        TextColor = button.TextColor,
                        FontSize = button.FontSize,
                        Padding = button.ButtonPadding,
                        MinimumWidthRequest = button.Width,
                        HeightRequest = button.Height + button.ButtonPadding.VerticalThickness
                    });
                }
            }
            var header = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = model.HeaderBackground, IsVisible = model.ShowHeader };
            header.Children.Add(new Image { Source = model.Icon, HeightRequest = model.IconHeight, Margin = model.IconPadding, IsVisible = model.ShowIcon });
            header.Children.Add(new Label { Text = model.Notice, TextColor = model.NoticeColor, FontSize = model.NoticeFontSize, Margin = model.NoticePadding, HorizontalOptions = model.NoticeHorizontal, HorizontalTextAlignment = model.XAlign });
            var close = new Image { Source = model.IconClose, HeightRequest = model.IconCloseHeight, Margin = model.IconClosePadding, IsVisible = model.ShowIconClose };
            // The close icon closes the popup whether or not closeOnBackgroundTap is set.
            close.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ClosePopups) });
            header.Children.Add(close);

            var dialog = new StackLayout
            {
                BackgroundColor = model.PopUpBackground,
                WidthRequest = model.PopUpWidth,
                MinimumHeightRequest = model.PopUpMinHeight,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    header,
                    new Label { Text = model.Message, FontSize = model.MessageFontSize, Margin = model.MessagePadding, HorizontalOptions = model.MessageHorizontal, VerticalOptions = model.MessageVertical, HorizontalTextAlignment = model.XAlign, IsVisible = model.ShowMessage },
                    buttons
                }
            };
            // Half-transparent black covers the host behind the dialog.
            var background = new Grid { BackgroundColor = Color.FromRgba(0, 0, 0, 0.5) };
            if (closeOnBackgroundTap)
            {
                background.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ClosePopups) });
            }
            // The background comes first so the dialog draws above it; the ScrollView lets a long
            // message scroll within PopUpMaxHeight.
            Content = new Grid { Children = { background, new ScrollView { Content = dialog, VerticalOptions = LayoutOptions.Center, HeightRequest = model.PopUpMaxHeight } } };
            // Proportional bounds 0,0,1,1 make the popup cover the whole host.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);
        }

        /// <summary>
        /// Opens Popup over the current host, in place of any open popup. The task ends when the
        /// popup closes; with closeOnBackgroundTap a tap beside the dialog closes it too.
        /// </summary>
        public static Task OpenPopups(bool closeOnBackgroundTap = true)
        {
            ClosePopups();
            // Keeps the awaiting code from running inside ClosePopups when the task completes.
            closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            shown = new PopupView(Popup, closeOnBackgroundTap);
            host.Children.Add(shown);
            return closed.Task;
        }

        public static void ClosePopups()
        {
            if (shown != null)
            {
                (shown.Parent as AbsoluteLayout)?.Children.Remove(shown);
                shown = null;
            }
            // Does nothing before the first open, and TrySetResult lets the same popup be closed
            // twice without throwing.
            closed?.TrySetResult(true);
        }
    }
}
