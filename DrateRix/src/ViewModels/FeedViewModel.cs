/*
 * Downloads the news feed as RSS text, parses it with LINQ to XML and refills FeedItems in feed
 * order. LoadItemsCommand runs ExecuteLoadItemsCommand, and IsBusy both stops a second load from
 * starting and disables the command, so ChangeCanExecute is raised each time IsBusy changes.
 * Message holds the empty-feed or error text and is cleared when a load begins.
 */
#region Usings
using DrateRix.Models;
using DrateRix.Resources;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
#endregion

namespace DrateRix.ViewModels
{
    /// <summary>
    /// Lists the items of the brokerage's RSS news feed (Configuration.NewsfeedUrl).
    /// </summary>
    public class FeedViewModel : ViewModel
    {
        #region Attributes
        private string _message;
        #endregion

        #region Properties
        /// <summary>
        /// Set once in the constructor and afterwards only cleared and refilled, so bindings keep
        /// one instance.
        /// </summary>
        public ObservableCollection<FeedItem> FeedItems { get; private set; }
        #endregion

        #region Constructors
        public FeedViewModel()
        {
            FeedItems = new ObservableCollection<FeedItem>();
        }
        #endregion

        #region Observable Properties
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }
        #endregion

        #region Commands
        private Command _loadItemsCommand;
        public Command LoadItemsCommand
        {
            get
            {
                // Built on first use; CanExecute reads IsBusy only when asked, hence the
                // ChangeCanExecute calls.
                return _loadItemsCommand ?? (_loadItemsCommand = new Command(
                async () => await ExecuteLoadItemsCommand(),
                () => !IsBusy));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the channel's items in feed order; a missing element gives a null field.
        /// </summary>
        public async Task ExecuteLoadItemsCommand()
        {
            // Also guards direct calls, which bypass the command's CanExecute.
            if (IsBusy) return;
            IsBusy = true;
            LoadItemsCommand.ChangeCanExecute();
            try
            {
                Message = string.Empty;
                FeedItems.Clear();

                string rss;
                using (var client = new HttpClient())
                {
                    // A network failure or a non-success status throws here and ends in the catch
                    // below.
                    rss = await client.GetStringAsync(App.CurrentApp.Configuration.NewsfeedUrl);
                }

                foreach (var item in XDocument.Parse(rss).Descendants("item"))
                {
                    FeedItems.Add(new FeedItem
                    {
                        Title = (string)item.Element("title"),
                        Link = (string)item.Element("link"),
                        Description = (string)item.Element("description")
                    });
                }

                if (FeedItems.Count == 0)
                {
                    Message = string.Format(AppResources.Culture, AppResources.NoDataFoundMessage, AppResources.NewsEntity);
                }
            }
            catch (Exception ex)
            {
                // Items were cleared before the download and are added only after parsing
                // succeeded, so a failed load leaves the list empty.
                Message = string.Format(AppResources.Culture, AppResources.UnableToLoadData, AppResources.NewsEntity, ex.Message);
            }

            IsBusy = false;
            LoadItemsCommand.ChangeCanExecute();
        }
        #endregion
    }
}
