/*
 * Builds a dropdown menu of feedback classes taken from a registry and keeps track of which one is
 * selected. Only active classes are listed, and optionally only those that already have recorded
 * training duration. The DropdownListButton is created lazily: IsReady calls Rebuild while
 * listControl is null, and Rebuild leaves it null until the registry, the activation manager and,
 * when filtering, complete statistics are all available, so most members retry the build on each
 * access. Changing any source calls Reset, which drops the control and the selection. Settings
 * made before the control exists wait in nullable fields and are applied at the end of Rebuild.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using TeldeTix.Activation;
using TeldeTix.Localization;
using TeldeTix.SessionStatistics;

namespace TeldeTix.Mobile
{
    public class FeedbackMenu
    {
        /// <summary>
        /// Null means the menu is not ready; IsReady tries to build it whenever it is null.
        /// </summary>
        private DropdownListButton listControl;

        private IFeedbackClassRegistry feedbackClassRegistry;
        private ISessionStatisticProvider statisticProvider;
        private IFeedbackActivationManager activationManager;

        /// <summary>
        /// When true, the build also waits for duration statistics and lists only classes that have
        /// samples.
        /// </summary>
        private bool ignoreNeverTrainedFeedbacks;

        /// <summary>
        /// The filtered classes the menu was built from; Find and the fallbacks to the first class
        /// read it.
        /// </summary>
        private ICollection<FeedbackClass> feedbackClassCollection;

        /// <summary>
        /// A sentinel item data that Render recognises by reference as the "any" entry.
        /// </summary>
        public static readonly FeedbackClass AnyFeedbackClass = new FeedbackClass();

        /// <summary>
        /// The "any" item is always added to the list and only hidden when this is false.
        /// </summary>
        private bool hasAnyFeedbackMenuItem;
        private DropdownList.Item anyFeedbackMenuItem;
        private string anyFeedbackMenuItemText = "Any feedback";

        /// <summary>
        /// Name of the selected class; null stands for the "any" entry.
        /// </summary>
        private string selectedFeedback;

        /// <summary>
        /// Pending settings for a control not yet built. Null means unset, and Rebuild then keeps
        /// the control's default, except Background and DropdownListScrollable, which get their own
        /// defaults.
        /// </summary>
        private int? buttonFontSize;
        private int? dropdownListFontSize;
        private Vector2? position;
        private PushButton.BackgroundType? background;
        private Rect? frame;
        private bool? visible;
        private bool? enabled;
        private bool? dropdownListScrollable;
        private bool? acceptsUserInput;
        private bool? autoFitsByHeight;
        private bool? autoFitsByWidth;
        private bool? showDescriptions;

        /// <summary>
        /// Groups of class names. Rebuild lists the named classes in this order, each group between
        /// separators, followed by any classes not named.
        /// </summary>
        private IEnumerable<IEnumerable<string>> groupOrdering;

        public bool HasAnyFeedbackMenuItem
        {
            // With no selection, turning the "any" item off selects the first class, because null
            // would no longer have an entry to show.
            set
            {
                if (hasAnyFeedbackMenuItem != value)
                {
                    hasAnyFeedbackMenuItem = value;

                    // IsReady may run Rebuild here, and the build already reads the new flag
                    // value.
                    if (IsReady && (selectedFeedback == null))
                    {
                        if (hasAnyFeedbackMenuItem)
                        {
                            listControl.Title = anyFeedbackMenuItemText;
                        }
                        else
                        {
                            // First cannot fail here: Rebuild creates no control when the
                            // collection is empty, so a ready menu has at least one class.
                            var firstFeedbackClass = feedbackClassCollection.First();
                            selectedFeedback = firstFeedbackClass.Name;
                            listControl.Title = firstFeedbackClass.UserFriendlyName;
                        }
                    }

                    if (anyFeedbackMenuItem != null)
                    {
                        anyFeedbackMenuItem.Visible = hasAnyFeedbackMenuItem;
                    }
                }
            }
            get { return hasAnyFeedbackMenuItem; }
        }

        public string AnyFeedbackMenuItemText
        {
            set
            {
                // Null or empty text is ignored, so the default text stays.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (anyFeedbackMenuItemText != value)
                {
                    anyFeedbackMenuItemText = value;

                    if (anyFeedbackMenuItem != null)
                    {
                        anyFeedbackMenuItem.Text = anyFeedbackMenuItemText;
                    }
                }
            }
            get { return anyFeedbackMenuItemText; }
        }

        public IFeedbackClassRegistry FeedbackClassRegistry
        {
            // A new registry invalidates the menu. When filtering, statistics are requested again
            // so that a later build can complete.
            set
            {
                if (feedbackClassRegistry != value)
                {
                    feedbackClassRegistry = value;
                    Reset();

                    if (ignoreNeverTrainedFeedbacks)
                    {
                        RequestStatistics();
                    }
                }
            }

            get { return feedbackClassRegistry; }
        }

        public ISessionStatisticProvider StatisticProvider
        {
            set
            {
                if (statisticProvider != value)
                {
                    statisticProvider = value;
                    Reset();

                    if (ignoreNeverTrainedFeedbacks)
                    {
                        RequestStatistics();
                    }
                }
            }

            get { return statisticProvider; }
        }

        public IFeedbackActivationManager ActivationManager
        {
            // The activation check does not use statistics, so only a reset is needed here.
            set
            {
                if (activationManager != value)
                {
                    activationManager = value;
                    Reset();
                }
            }
            get { return activationManager; }
        }

        /// <summary>
        /// Switching filtering on resets the menu and requests the statistics the build will wait
        /// for.
        /// </summary>
        public bool IgnoreNeverTrainedFeedbacks
        {
            set
            {
                if (ignoreNeverTrainedFeedbacks != value)
                {
                    ignoreNeverTrainedFeedbacks = value;
                    Reset();

                    if (ignoreNeverTrainedFeedbacks)
                    {
                        RequestStatistics();
                    }
                }
            }
            get { return ignoreNeverTrainedFeedbacks; }
        }

        /// <summary>
        /// This getter has a side effect: it may build the control, and it is called by nearly
        /// every member.
        /// </summary>
        public bool IsReady
        {
            get
            {
                if (listControl == null)
                {
                    Rebuild();
                }

                return (listControl != null);
            }
        }

        /// <summary>
        /// Always starts from a clean state, but for a selection stored before the build. If any
        /// early return is taken, listControl stays null, so the menu keeps reporting not-ready and
        /// is retried on the next access.
        /// </summary>
        private void Rebuild()
        {
            // Reset clears selectedFeedback, so the selection is saved and put back.
            var storedSelection = selectedFeedback;
            Reset();
            selectedFeedback = storedSelection;

            if (feedbackClassRegistry == null)
            {
                return;
            }

            if (activationManager == null)
            {
                return;
            }

            if (ignoreNeverTrainedFeedbacks)
            {
                if (statisticProvider == null)
                {
                    return;
                }

                // The build waits until the duration result for every registry class reports
                // IsComplete.
                if (!AllStatisticResponsesReturned())
                {
                    return;
                }
            }

            feedbackClassCollection = GetFeedbackCollection();

            // With no classes nothing is built; the menu stays not ready and ItemCount reports 0.
            if (feedbackClassCollection.Count == 0)
            {
                return;
            }

            listControl = new DropdownListButton();

            // A selection stored before the build is kept across the Reset above and validated
            // here.
            if (selectedFeedback != null)
            {
                // A stored name that is no longer in the collection falls back to the first class.
                var feedbackClass = Find(selectedFeedback);

                if (feedbackClass == null)
                {
                    feedbackClass = feedbackClassCollection.First();
                }

                selectedFeedback = feedbackClass.Name;
                listControl.Title = feedbackClass.UserFriendlyName;
            }
            else
            {
                if (hasAnyFeedbackMenuItem)
                {
                    listControl.Title = anyFeedbackMenuItemText;
                }
                else
                {
                    var firstFeedbackClass = feedbackClassCollection.First();
                    selectedFeedback = firstFeedbackClass.Name;
                    listControl.Title = firstFeedbackClass.UserFriendlyName;
                }
            }

            listControl.Background = background ?? PushButton.BackgroundType.Black;

            listControl.Icon = Resources.Load<Texture>("Mobile/Textures/MMCaret");
            listControl.IconHover = Resources.Load<Texture>("Mobile/Textures/MMCaretOver");

            // The "any" entry and a separator come first even when the entry is hidden. The entry
            // has an empty description and the sentinel as its data.
            anyFeedbackMenuItem = listControl.AddItem(anyFeedbackMenuItemText, string.Empty, AnyFeedbackClass);
            anyFeedbackMenuItem.Visible = hasAnyFeedbackMenuItem;
            listControl.AddSeparatorItem();

            if (groupOrdering == null)
            {
                foreach (var feedbackClass in feedbackClassCollection)
                {
                    listControl.AddItem(feedbackClass.UserFriendlyName, feedbackClass.Description, feedbackClass);
                }
            }
            else
            {
                // A copy, so each matched class can be removed; this way a class appears at most
                // once, and names without a match are skipped.
                var remainingFeedbackClassList = new List<FeedbackClass>(feedbackClassCollection);
                foreach (var group in groupOrdering)
                {
                    // Example: classes A, B, C and ordering [[C, X], [A]] give any, separator,
                    // separator, C, separator, separator, A, separator, B.
                    listControl.AddSeparatorItem();
                    foreach (var name in group)
                    {
                        for (int i = 0; i < remainingFeedbackClassList.Count; ++i)
                        {
                            var feedbackClass = remainingFeedbackClassList[i];
                            if (feedbackClass.Name == name)
                            {
                                listControl.AddItem(feedbackClass.UserFriendlyName, feedbackClass.Description, feedbackClass);
                                remainingFeedbackClassList.RemoveAt(i);
                                break;
                            }
                        }
                        // Stops early once every class has been placed.
                        if (remainingFeedbackClassList.Count == 0)
                        {
                            break;
                        }
                    }
                    listControl.AddSeparatorItem();

                    if (remainingFeedbackClassList.Count == 0)
                    {
                        break;
                    }
                }
                // Classes not named in any group are appended in collection order.
                for (int i = 0; i < remainingFeedbackClassList.Count; ++i)
                {
                    var feedbackClass = remainingFeedbackClassList[i];
                    listControl.AddItem(feedbackClass.UserFriendlyName, feedbackClass.Description, feedbackClass);
                }
            }

            // Scrolling defaults to on when it was never set.
            listControl.DropdownListScrollable = dropdownListScrollable ?? true;

            // Pending settings are applied only when they were set; a setter used after the build
            // writes straight to the control.
            if (buttonFontSize != null)
            {
                listControl.ButtonFontSize = buttonFontSize.Value;
            }
            if (dropdownListFontSize != null)
            {
                listControl.DropdownListFontSize = dropdownListFontSize.Value;
            }
            if (position != null)
            {
                listControl.Position = position.Value;
            }
            if (frame != null)
            {
                listControl.Frame = frame.Value;
            }
            if (visible != null)
            {
                listControl.Visible = visible.Value;
            }
            if (enabled != null)
            {
                listControl.Enabled = enabled.Value;
            }
            if (autoFitsByHeight != null)
            {
                listControl.AutoFitsByHeight = autoFitsByHeight.Value;
            }
            if (autoFitsByWidth != null)
            {
                listControl.AutoFitsByWidth = autoFitsByWidth.Value;
            }
            if (showDescriptions != null)
            {
                listControl.ShowDescriptions = showDescriptions.Value;
            }
            // ItemCount counts the visible entries here. When it reports 1, there is nothing to
            // choose, so the list is locked and a pending AcceptsUserInput is ignored.
            if (ItemCount == 1)
            {
                listControl.CanShowDropdownList = false;
                listControl.AcceptsUserInput = false;
            }
            else if (acceptsUserInput != null)
            {
                listControl.AcceptsUserInput = acceptsUserInput.Value;
            }
        }

        /// <summary>
        /// Returns null when the menu is not ready or nothing was picked during this pass.
        /// </summary>
        public FeedbackClass Render()
        {
            if (!IsReady)
            {
                return null;
            }

            var selectedItem = listControl.Render();
            if (selectedItem == null)
            {
                return null;
            }

            var selectedFeedbackClass = selectedItem as FeedbackClass;

            // A reference check against the sentinel: picking "any" clears the selection and shows
            // the "any" text as the title.
            if (ReferenceEquals(selectedFeedbackClass, FeedbackMenu.AnyFeedbackClass))
            {
                selectedFeedback = null;
                listControl.Title = anyFeedbackMenuItemText;
            }
            else
            {
                selectedFeedback = selectedFeedbackClass.Name;
                listControl.Title = selectedFeedbackClass.UserFriendlyName;
            }

            return selectedFeedbackClass;
        }

        /// <summary>
        /// Checks every registry class, not only active ones, using the same duration-total query
        /// that RequestStatistics issues.
        /// </summary>
        private bool AllStatisticResponsesReturned()
        {
            var durationSum = new StatisticParameter(StatisticType.Duration, StatisticMethod.Total);

            for (int i = 0; i < feedbackClassRegistry.FeedbackClassCount; ++i)
            {
                var durationSumRequestResult = statisticProvider.GetStatistic(
                    new TrainingCategoryFilteringParameters() { SessionFeedback = feedbackClassRegistry.GetFeedbackClassAt(i).Name },
                    durationSum
                );

                if (!durationSumRequestResult.IsComplete)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Without filtering, lists every active class except the one named "BVP". With filtering,
        /// a class also needs a complete duration result with more than zero samples. When nothing
        /// passes, the registry's default class is used if it passes the name and activation
        /// checks.
        /// </summary>
        private ICollection<FeedbackClass> GetFeedbackCollection()
        {
            var feedbackCollection = new List<FeedbackClass>();

            if (!ignoreNeverTrainedFeedbacks)
            {
                for (int i = 0; i < feedbackClassRegistry.FeedbackClassCount; ++i)
                {
                    var feedbackClass = feedbackClassRegistry.GetFeedbackClassAt(i);

                    if ((feedbackClass.Name == "BVP") || !activationManager.IsFeedbackClassActive(feedbackClass.Name))
                    {
                        continue;
                    }

                    feedbackCollection.Add(feedbackClass);
                }

                return feedbackCollection;
            }

            var durationSum = new StatisticParameter(StatisticType.Duration, StatisticMethod.Total);

            for (int i = 0; i < feedbackClassRegistry.FeedbackClassCount; ++i)
            {
                var feedbackClass = feedbackClassRegistry.GetFeedbackClassAt(i);

                var durationSumRequestResult = statisticProvider.GetStatistic(
                    new TrainingCategoryFilteringParameters() { SessionFeedback = feedbackClass.Name },
                    durationSum
                );

                // Incomplete results are skipped; Rebuild only gets this far once all of them are
                // complete.
                if (!durationSumRequestResult.IsComplete)
                {
                    continue;
                }

                var durationSumResponse = (Statistic)durationSumRequestResult;

                if (durationSumResponse.Data.SampleCount <= 0)
                {
                    continue;
                }

                if ((feedbackClass.Name == "BVP") || !activationManager.IsFeedbackClassActive(feedbackClass.Name))
                {
                    continue;
                }

                feedbackCollection.Add(feedbackClass);
            }

            if ((feedbackCollection.Count == 0) && (feedbackClassRegistry.DefaultFeedbackClass != null))
            {
                if ((feedbackClassRegistry.DefaultFeedbackClass.Name != "BVP") &&
                    activationManager.IsFeedbackClassActive(feedbackClassRegistry.DefaultFeedbackClass.Name))
                {
                    feedbackCollection.Add(feedbackClassRegistry.DefaultFeedbackClass);
                }
            }

            return feedbackCollection;
        }

        /// <summary>
        /// Needs a built collection, which callers ensure by checking IsReady first. Returns null
        /// for an unknown name.
        /// </summary>
        private FeedbackClass Find(string feedback)
        {
            return feedbackClassCollection.FirstOrDefault((f) => (f.Name == feedback));
        }

        public bool Contains(string feedback)
        {
            if (!IsReady)
            {
                return false;
            }

            return (Find(feedback) != null);
        }

        public Vector2 GetSizeThatFits(Vector2 size)
        {
            if (!IsReady)
            {
                return Vector2.zero;
            }

            return listControl.GetSizeThatFits(size);
        }

        /// <summary>
        /// This and the similar properties below forward to the control when it is ready, and
        /// otherwise store the value for Rebuild. Getters fall back to the stored value or to a
        /// fixed default.
        /// </summary>
        public int ButtonFontSize
        {
            set
            {
                if (IsReady)
                {
                    listControl.ButtonFontSize = value;
                }
                else
                {
                    buttonFontSize = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.ButtonFontSize;
                }

                return buttonFontSize ?? 0;
            }
        }

        public int DropdownListFontSize
        {
            set
            {
                if (IsReady)
                {
                    listControl.DropdownListFontSize = value;
                }
                else
                {
                    dropdownListFontSize = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.DropdownListFontSize;
                }

                return dropdownListFontSize ?? 0;
            }
        }

        public Vector2 Position
        {
            set
            {
                if (IsReady)
                {
                    listControl.Position = value;
                }
                else
                {
                    position = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.Position;
                }

                return position ?? Vector2.zero;
            }
        }

        public PushButton.BackgroundType Background
        {
            set
            {
                if (IsReady)
                {
                    listControl.Background = value;
                }
                else
                {
                    background = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.Background;
                }

                return background ?? PushButton.BackgroundType.Black;
            }
        }

        public Rect Bounds
        {
            // Unlike most members, this does not go through IsReady, so a successful build must
            // come first.
            get
            {
                return listControl.Bounds;
            }
        }

        public Rect Frame
        {
            set
            {
                if (IsReady)
                {
                    listControl.Frame = value;
                }
                else
                {
                    frame = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.Frame;
                }

                return frame ?? new Rect();
            }
        }

        public bool Visible
        {
            set
            {
                if (IsReady)
                {
                    listControl.Visible = value;
                }
                else
                {
                    visible = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.Visible;
                }

                return visible ?? false;
            }
        }

        public bool Enabled
        {
            set
            {
                if (IsReady)
                {
                    listControl.Enabled = value;
                }
                else
                {
                    enabled = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.Enabled;
                }

                return enabled ?? true;
            }
        }

        public bool DropdownListVisible
        {
            // Likewise reads the control directly, and it inherits the wrapper's rule that only
            // false has an effect.
            set
            {
                listControl.DropdownListVisible = value;
            }

            get
            {
                return listControl.DropdownListVisible;
            }
        }

        public bool DropdownListScrollable
        {
            set
            {
                if (IsReady)
                {
                    listControl.DropdownListScrollable = value;
                }
                else
                {
                    dropdownListScrollable = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.DropdownListScrollable;
                }

                return dropdownListScrollable ?? true;
            }
        }

        public bool AcceptsUserInput
        {
            set
            {
                if (IsReady)
                {
                    // A single-entry menu keeps input off, as set by Rebuild, whatever value is
                    // passed.
                    if (ItemCount != 1)
                    {
                        listControl.AcceptsUserInput = value;
                    }
                }
                else
                {
                    acceptsUserInput = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.AcceptsUserInput;
                }

                return acceptsUserInput ?? true;
            }
        }

        public bool AutoFitsByHeight
        {
            set
            {
                if (IsReady)
                {
                    listControl.AutoFitsByHeight = value;
                }
                else
                {
                    autoFitsByHeight = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.AutoFitsByHeight;
                }

                return autoFitsByHeight ?? false;
            }
        }

        public bool AutoFitsByWidth
        {
            set
            {
                if (IsReady)
                {
                    listControl.AutoFitsByWidth = value;
                }
                else
                {
                    autoFitsByWidth = value;
                }
            }

            get
            {
                if (IsReady)
                {
                    return listControl.AutoFitsByWidth;
                }

                return autoFitsByWidth ?? false;
            }
        }

        /// <summary>
        /// Leaves pending settings, the "any" flag and the group ordering alone, so the next
        /// IsReady rebuilds using them.
        /// </summary>
        private void Reset()
        {
            listControl = null;
            feedbackClassCollection = null;
            anyFeedbackMenuItem = null;
            selectedFeedback = null;
        }

        public bool IsEmpty
        {
            get { return (ItemCount == 0); }
        }

        /// <summary>
        /// The "any" item is always in the list, so one is subtracted from the count when that item
        /// is hidden.
        /// </summary>
        public int ItemCount
        {
            get
            {
                if (!IsReady)
                {
                    return 0;
                }

                var itemCount = listControl.ListItemCount;

                if (!hasAnyFeedbackMenuItem)
                {
                    --itemCount;
                }

                return itemCount;
            }
        }

        public string SelectedFeedback
        {
            set
            {
                if (selectedFeedback == value)
                {
                    return;
                }

                // Null or empty selects "any" only when that entry is enabled; otherwise the call
                // is ignored.
                if (string.IsNullOrEmpty(value))
                {
                    if (hasAnyFeedbackMenuItem)
                    {
                        selectedFeedback = null;

                        if (IsReady)
                        {
                            listControl.Title = anyFeedbackMenuItemText;
                        }
                    }

                    return;
                }

                // If IsReady manages to build here, the name is checked below instead of being
                // stored unchecked.
                if (!IsReady)
                {
                    // Stored unchecked for now; Rebuild later replaces an unknown name with the
                    // first class.
                    selectedFeedback = value;
                    return;
                }

                var feedbackClass = Find(value);
                // Once the menu is ready, unknown names are ignored and the current selection
                // stays.
                if (feedbackClass == null)
                {
                    return;
                }

                selectedFeedback = feedbackClass.Name;
                listControl.Title = feedbackClass.UserFriendlyName;
            }

            get
            {
                // Returns null while the menu is not ready, even when a name is waiting to be
                // used.
                if (!IsReady)
                {
                    return null;
                }

                return selectedFeedback;
            }
        }

        /// <summary>
        /// Issues one duration-total request per registry class. These are the results that
        /// AllStatisticResponsesReturned and GetFeedbackCollection later read.
        /// </summary>
        private void RequestStatistics()
        {
            if ((feedbackClassRegistry == null) || (statisticProvider == null))
            {
                return;
            }

            var durationSumParameters = new StatisticParameter[] { new StatisticParameter(StatisticType.Duration, StatisticMethod.Total) };

            for (int i = 0; i < feedbackClassRegistry.FeedbackClassCount; ++i)
            {
                statisticProvider.RequestStatistics(
                    new TrainingCategoryFilteringParameters() { SessionFeedback = feedbackClassRegistry.GetFeedbackClassAt(i).Name },
                    durationSumParameters
                );
            }
        }

        public bool ShowDescriptions {
            set {
                // Descriptions are shown by default when this was never set.
                if (IsReady) {
                    listControl.ShowDescriptions = value;
                } else {
                    showDescriptions = value;
                }
            }
            get {
                if (IsReady) {
                    return listControl.ShowDescriptions;
                }

                return showDescriptions ?? true;
            }
        }

        public IEnumerable<IEnumerable<string>> GroupOrdering {
            set {
                // Compared by reference; assigning a different sequence forces a rebuild.
                if (groupOrdering != value) {
                    groupOrdering = value;
                    Reset();
                }
            }
            get { return groupOrdering; }
        }
    }
}
