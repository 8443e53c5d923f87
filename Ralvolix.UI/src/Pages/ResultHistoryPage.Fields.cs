using Xamarin.Forms;

namespace Ralvolix.UI.Pages
{
    public partial class ResultHistoryPage
    {
        // The views that the code-built InitializeComponent (ResultHistoryPage.Layout) names.
        private ResultHistoryPage ResultHistoryPageRef;
        private Grid NavBar;
        private ImageButton BackButton;
        private Label TitleBarLabel;
        private RefreshView refreshView;
        private CollectionView ResultView;
        private ContentView Overlay;
        private StackLayout NoConnectionPopup;
        private Button NoConnectionPopupConfirm;

        /// <summary>
        /// The row template of the result list: each row is a fresh result card
        /// (CreateResultItemView, ResultHistoryPage.ResultItemView).
        /// </summary>
        private sealed class ResultItemTemplate
        {
            internal ResultHistoryPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => root.CreateResultItemView();
        }
    }
}
