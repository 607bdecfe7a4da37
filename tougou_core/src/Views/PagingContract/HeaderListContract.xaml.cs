/*
 * Shows a paged contract list's header label and previous/next taps, linked to the list through a
 * named-event bus. The constructor subscribes handlers for header text and button state, attaches
 * tap recognizers that dispatch paging events, and sets the initial next-button visibility from a
 * stored deal count. Later visibility changes come only from incoming events.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuaviVex.CustomControlLib;
using QuaviVex.EventManagerLib;
using QuaviVex.LocalStorageLib;

namespace tougou_core.Views.PagingContract
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderListContract : ContentView
    {
        public HeaderListContract()
		{
            InitializeComponent();

            EventManager.Listen("EventSetHeaderText", eventSetHeaderText);
            EventManager.Listen("EventActiveButtonPrevNext", ActiveButtonPrevNext);

            TapGestureRecognizer prevRecognizer = new TapGestureRecognizer();
            prevRecognizer.Tapped += dispatchGotoPrepreviousListContract;

            TapGestureRecognizer nexRecognizer = new TapGestureRecognizer();
            nexRecognizer.Tapped += dispatchGotoNextListContract;

            // Reads the stored deal count; int.Parse throws if the stored text is not an integer.
            LocalStorage cachDeal = new LocalStorage();
            cachDeal.Load("deal_count");
            int totalCnt = int.Parse(cachDeal.Result.Value);
            // Next appears only when the deals overflow one page; a count exactly equal to
            // PAGE_SIZE hides it.
            if ( totalCnt > ViewModels.PagingContractViewModel.PAGE_SIZE )
            {
                btnNext.IsVisible = true;
            }
            else
            {
                btnNext.IsVisible = false;
            }

            btnPrev.GestureRecognizers.Add(prevRecognizer);
            btnNext.GestureRecognizers.Add(nexRecognizer);
        }

        /// <summary>
        /// Prev is hidden on page 1 and next on the last page; with PageCnt 1 and MaxPage 1 both
        /// hide, so the enclosing StackLayout is hidden too. The "as" cast yields null for other
        /// argument types, and reading PageCnt then throws.
        /// </summary>
        void ActiveButtonPrevNext(object sender, EventArgs args)
        {
            ActivePrevNextEventArgs e = args as ActivePrevNextEventArgs;
            if (e.PageCnt == 1)
            {
                btnPrev.IsVisible = false;
            }
            else
            {
                btnPrev.IsVisible = true;
            }

            if (e.PageCnt == e.MaxPage)
            {
                btnNext.IsVisible = false;
            }
            else
            {
                btnNext.IsVisible = true;
            }

            // Hiding the parent removes an empty button row; this expects btnNext to sit directly
            // in a StackLayout.
            if ( btnNext.IsVisible == false && btnPrev.IsVisible == false )
            {
                (btnNext.Parent as StackLayout).IsVisible = false;
            }
            else
            {
                (btnNext.Parent as StackLayout).IsVisible = true;
            }
        }

        void eventSetHeaderText(object sender, EventArgs args)
        {
            TextNumberCurentEventArgs e = args as TextNumberCurentEventArgs;
            headerInfoPaging.Text = e.Text;
        }

        void dispatchGotoPrepreviousListContract(object sender, EventArgs e)
        {
            // Only announces the request with this view as sender; subscribers perform the actual
            // paging.
            EventManager.Dispatch("EventGoToPrevListContract", this);
        }

        void dispatchGotoNextListContract(object sender, EventArgs e)
        {
            EventManager.Dispatch("EventGoToNextListContract", this);
        }
    }
}
