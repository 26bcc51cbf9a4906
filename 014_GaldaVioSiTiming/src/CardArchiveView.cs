/*
 * Searches the SI-Card archive by card number, card label, owner name and membership number, and
 * shows the matches in a sorted grid. Each filled filter adds one array of matches, and the arrays
 * are passed together to DataTable.Intersection; with no filter filled, the whole archive is
 * listed. A user search that finds exactly one card opens it in the card view at once. The archive
 * count label is refreshed each time the view opens, after returning from a child view and after
 * Delete All. On return from a child, the search is rerun only if the grid already held results.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using MembershipTypeConfig = GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTiming
{
    public class CardArchiveView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, ISearchView
    {
        /// <summary>
        /// Created once in the constructor and reused for every card that is opened.
        /// </summary>
        private ViewCardArchiveView viewCardArchiveView;
        private Label archiveCount;
        private TextBoxCardNumber cardNumber;
        private TextBoxInteger cardLabel;
        private TextBoxText name;
        private TextBoxText membershipNumber;
        /// <summary>
        /// Each entry carries a whole array of sort keys, and DoSearch hands the selected array to
        /// CardArchiveSorter.
        /// </summary>
        private DropDownList<CardArchive.SortOrder[]> sortOrder;
        private Grid<CardArchive> grid;

        public CardArchiveView(SiTiming application, View parentView) : base(application, parentView, false)
        {
            AddToNavigationPanel(new ImportArchiveView(application, this));
            AddToNavigationPanel(new IofXmlImportCompetitorListView(application, this));
            AddToNavigationPanel(new ImportBMBOFileView(application, this));
            AddToNavigationPanel(new AddCardArchiveView(application, this));
            AddToNavigationPanel(new CardArchiveMembershipTypesView(application, this));
            viewCardArchiveView = new ViewCardArchiveView(application, this);
        }

        protected override void DelayedBuild()
        {
            archiveCount = new Label(this);
            Label spacer = new Label(this);

            cardNumber = new TextBoxCardNumber(this);
            cardNumber.Label = "SI-Card Number";
            cardNumber.Required = false;

            cardLabel = new TextBoxInteger(this);
            cardLabel.Label = "SI-Card Label";
            cardLabel.Required = false;

            name = new TextBoxText(this);
            name.Label = "Owner Name";
            name.Required = false;

            membershipNumber = new TextBoxText(this);
            membershipNumber.Label = "Membership Number";
            // Limits input to 15 characters and sets CapsLock on the box.
            membershipNumber.Length = 15;
            membershipNumber.CapsLock = true;
            membershipNumber.Required = false;

            sortOrder = new DropDownList<CardArchive.SortOrder[]>(this);
            sortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            sortOrder.Label = "Sort by";
            sortOrder.Data = new DropDownList<CardArchive.SortOrder[]>.DropDownListData[]
            {
                new DropDownList<CardArchive.SortOrder[]>.DropDownListData("SI-Card Number", new CardArchive.SortOrder[]{ CardArchive.SortOrder.CardNumber, CardArchive.SortOrder.Name }),
                new DropDownList<CardArchive.SortOrder[]>.DropDownListData("SI-Card Label", new CardArchive.SortOrder[]{ CardArchive.SortOrder.CardLabel, CardArchive.SortOrder.CardNumber, CardArchive.SortOrder.Name }),
                new DropDownList<CardArchive.SortOrder[]>.DropDownListData("Name", new CardArchive.SortOrder[]{ CardArchive.SortOrder.Name })
            };

            Button search = new Button(this);
            search.SetAction(WinAction.Search);

            grid = new Grid<CardArchive>(this, 4);
            grid.Titles = new string[]
            {
                "SI-Card Number", "SI-Card Label", "Status", "Owner Name"
            };
            grid.setColumnWidths(new int[]
            {
                100, 100, 100, 400
            });
            grid.DrillDownDelegate = ViewCard;
        }

        protected override Action[] Actions
        {
            get
            {
                // Copies the base actions and appends Delete All, so the inherited actions stay
                // first.
                List<Action> actions = new List<Action>(base.Actions);
                actions.Add(new Action("Delete All", "DeleteAll.gif", DeleteAll));
                
                return actions.ToArray();
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            RefreshArchiveCount();
        }

        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            RefreshArchiveCount();
            // The search is rerun only if results were already shown, so a view the user never
            // searched stays empty. It passes false so a single result does not reopen the card
            // the user has just closed.
            if (grid.GotData)
            {
                DoSearch(false);
            }
        }

        private void RefreshArchiveCount()
        {
            archiveCount.Text = CardArchive.RecordsInArchive(Application.Database, null).ToString() + " cards in the archive.";
        }

        private void DeleteAll()
        {
            // The deletion runs only through the callback given to ShowSuperQuestion.
            Application.ShowSuperQuestion("Delete the entire SI-Card archive?", () =>
            {
                Exception exception = null;
                // A failure inside the transaction is caught by the error callback and held in
                // exception, not thrown, so the clearing and count refresh below still run.
                Application.Database.RunTransaction((DataTransaction transaction) =>
                {
                    CardArchive.EmptyArchive(Application.Database, transaction);

                }, null, (Exception e) => exception = e);

                // Cleared whether or not the delete succeeded, so the grid does not keep listing
                // the cards from the earlier search. The captured exception is logged last.
                ClearView();
                RefreshArchiveCount();
                if (exception != null)
                {
                    Application.LogException(exception);
                }
            }, null);
        }

        public override string GetName()
        {
            return "SI-Card Archive";
        }

        public void Search()
        {
            // The ISearchView entry point; it counts as user-initiated, so a single match opens at
            // once.
            DoSearch(true);
        }

        private void DoSearch(bool userInitiated)
        {
            // If validation fails, the method returns and the grid keeps its earlier contents.
            if (ValidateView() == false)
            {
                return;
            }

            List<CardArchive[]> searchResults = new List<CardArchive[]>();
            // A card number matches at most one card. When nothing is found, an empty array is
            // still added. Without it, a lone unmatched card-number filter would leave
            // searchResults empty and fall through to listing every card.
            if (cardNumber.Value != null)
            {
                CardArchive card = CardArchive.FindByCardNumber(Application.Database, cardNumber.Value.Value);
                if (card != null)
                {
                    searchResults.Add(new CardArchive[] { card });
                }
                else
                {
                    searchResults.Add(new CardArchive[0]);
                }
            }
            if (cardLabel.Value != null)
            {
                searchResults.Add(CardArchive.FindByCardLabel(Application.Database, cardLabel.Value.Value));
            }
            if (string.IsNullOrEmpty(name.Value) == false)
            {
                searchResults.Add(CardArchive.FindByName(Application.Database, name.Value));
            }
            if (string.IsNullOrEmpty(membershipNumber.Value) == false)
            {
                List<CardArchive> membershipNumberSearch = new List<CardArchive>();
                // The number is searched under every configured membership type and the hits are
                // merged into one array, so a match under any type counts as a single filter
                // result.
                foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in DataTableCacheGet.Singleton.CardArchiveMembershipTypesAll)
                {
                    membershipNumberSearch.AddRange(CardArchive.FindByMembershipNumber(Application.Database, membershipType, membershipNumber.Value));
                }

                searchResults.Add(membershipNumberSearch.ToArray());
            }

            CardArchive[] results;
            // No filter was filled, so every record in the archive is listed.
            if (searchResults.Count == 0)
            {
                results = results = CardArchive.GetAll(Application.Database);
            }
            else
            {
                results = DataTable.Intersection(searchResults.ToArray());
            }

            Array.Sort(results, new CardArchive.CardArchiveSorter(sortOrder.Value));

            List<Grid<CardArchive>.GridRow> gridRows = new List<Grid<CardArchive>.GridRow>();
            foreach (CardArchive cardArchive in results)
            {
                string[] data = new string[grid.getColumnCount()];
                // Card number and label may be null; their cells are then left null.
                if (cardArchive.CardNumber != null)
                {
                    data[0] = cardArchive.CardNumber.ToString();
                }
                if (cardArchive.CardLabel != null)
                {
                    data[1] = cardArchive.CardLabel.ToString();
                }
                // The status enum name is passed through FormatEnumName for display.
                data[2] = CommonFunctions.FormatEnumName(cardArchive.Status.ToString());
                data[3] = cardArchive.NameForDisplay;
                gridRows.Add(new Grid<CardArchive>.GridRow(cardArchive, data));
            }

            grid.SetData(gridRows.ToArray());
            // Only a user search opens a lone result. The reshow after returning from a child
            // passes false, so closing the card view with one result in the grid does not bounce
            // straight back into it.
            if (userInitiated && results.Length == 1)
            {
                ViewCard(results[0]);
            }
        }

        private void ViewCard(CardArchive cardArchive)
        {
            new DataTableCacheSetCardArchive(this, cardArchive);
            Application.OpenView(viewCardArchiveView);
        }
    }
}
