/*
 * Shows the footer of a paged contract list, with previous and next buttons and a paging text
 * label. The constructor decides whether the next button starts visible from a stored deal count.
 * After that, two named events from EventManager drive the footer: one sets button visibility from
 * the current and last page, and one replaces the label text. Tapping a button sends a named event
 * and leaves the paging itself to whatever listens for it.
 */
using QuaviVex.EventManagerLib;
using QuaviVex.LocalStorageLib;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace tougou_core.Views.PagingContract {
    /// <summary>
    /// 契約書一覧フッター
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterListContract : ContentView {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FooterListContract() {
            InitializeComponent();
            // Listeners are registered before the buttons are set up, so page updates that arrive
            // later can override the initial visibility chosen below.
            registerListenerEvent();
            TapGestureRecognizer btnPrevTap = new TapGestureRecognizer();
            btnPrevTap.Tapped += dispatchGotoPrepreviousListContract;
            TapGestureRecognizer btnNextTap = new TapGestureRecognizer();
            btnNextTap.Tapped += dispatchGotoNextListContract;
            LocalStorage local = new LocalStorage();
            local.Load("deal_count");
            // int.Parse throws if the stored value is not an integer string, so the deal count
            // must be saved under this key before the footer is built.
            int deal_count = int.Parse(local.Result.Value);
            // Next is shown only when the deals exceed one page; a count equal to PAGE_SIZE fits
            // on one page and keeps it hidden.
            if (deal_count > ViewModels.PagingContractViewModel.PAGE_SIZE) {
                btnNext.IsVisible = true;
            }
            else {
                btnNext.IsVisible = false;
            }
            btnPrev.GestureRecognizers.Add(btnPrevTap);
            btnNext.GestureRecognizers.Add(btnNextTap);

        }

        /// <summary>
        /// リッスンするイベントを登録する
        /// </summary>
        private void registerListenerEvent() {
            EventManager.Listen("EventActiveButtonPrevNext", ActiveButtonPrevNext);
            EventManager.Listen("EventSetFooterText", eventSetFooterText);
        }

        /// <summary>
        /// 前へ・次へボタン制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ActiveButtonPrevNext(object sender, EventArgs args) {
            ActivePrevNextEventArgs actEvent = args as ActivePrevNextEventArgs;
            // For example, PageCnt 3 of MaxPage 5 shows both buttons, while PageCnt 1 of MaxPage 1
            // hides both.
            if (actEvent.PageCnt == 1)
                btnPrev.IsVisible = false;
            else
                btnPrev.IsVisible = true;

            if (actEvent.PageCnt == actEvent.MaxPage)
                btnNext.IsVisible = false;
            else
                btnNext.IsVisible = true;


            // When both buttons are hidden, the whole containing StackLayout is hidden too.
            if (btnNext.IsVisible == false && btnPrev.IsVisible == false)
                (btnNext.Parent as StackLayout).IsVisible = false;
            else
                (btnNext.Parent as StackLayout).IsVisible = true;
        }

        /// <summary>
        /// 前へイベントを発生させる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatchGotoPrepreviousListContract(object sender, EventArgs e) {
            // The footer itself is passed as the sender, and the event carries no page number.
            EventManager.Dispatch("EventGoToPrevListContract", this);
        }

        /// <summary>
        /// 次へイベントを発生させる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatchGotoNextListContract(object sender, EventArgs e) {
            EventManager.Dispatch("EventGoToNextListContract", this);
        }

        /// <summary>
        /// フッターテキストを切り替える
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void eventSetFooterText(object sender, EventArgs args) {
            TextNumberCurentEventArgs textNumber = args as TextNumberCurentEventArgs;
            // The new text replaces the old text completely.
            footerInfoPaging.Text = textNumber.Text;
        }
    }
}
