/*
 * Two shapes of a topic tree node. Topic nests its children in ChildTopics. TopicFlat is a row for
 * a flattened list that carries a Margin, a visibility flag and an arrow image path. Of all these
 * properties, only TopicFlat.IsVisible raises PropertyChanged, so showing or hiding rows reaches
 * bindings while changes to anything else do not. The full TopicFlat constructor picks
 * ArrowImagePath from the group and expanded flags, using the two arrow paths held on
 * MainViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Shared.ViewModels
{
    public class Topic
    {
        private string _Title;
        private int _ID;
        private int _Group_ID;
        private bool _IsExpanded;
        private bool _IsSelected;
        private bool _IsGroup;
        private string _ImagePath;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public int Group_ID
        {
            get { return _Group_ID; }
            set { _Group_ID = value; }
        }
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { _IsExpanded = value; }
        }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; }
        }
        public bool IsGroup
        {
            get { return _IsGroup; }
            set { _IsGroup = value; }
        }
        public string ImagePath
        {
            get { return _ImagePath; }
            set { _ImagePath = value; }
        }

        /// <summary>
        /// Each Topic starts with its own empty collection, so children can be added straight away.
        /// The setter can still replace it with another collection or with null.
        /// </summary>
        private ObservableCollection<Topic> childTopicsValue = new ObservableCollection<Topic>();
        public ObservableCollection<Topic> ChildTopics
        {
            get { return childTopicsValue; }
            set { childTopicsValue = value; }
        }

        /// <summary>
        /// Leaves strings null, numbers 0 and flags false, while ChildTopics is still the non-null
        /// empty collection from its initializer.
        /// </summary>
        public Topic()
        { }

        /// <summary>
        /// Sets only the scalar fields. Children are added to ChildTopics after construction.
        /// </summary>
        public Topic(string sTitle, int iID, int iGroup_ID, bool bIsExpanded, bool bIsSelected,
                            bool bIsGroup, string sImagePath)
        {
            Title = sTitle;
            ID = iID;
            Group_ID = iGroup_ID;
            IsExpanded = bIsExpanded;
            IsSelected = bIsSelected;
            IsGroup = bIsGroup;
            ImagePath = sImagePath;
        }
    }

    /// <summary>
    /// Unlike Topic, TopicFlat has no child collection. Hierarchy is expressed through ID, Group_ID
    /// and IsGroup on each row.
    /// </summary>
    public class TopicFlat : INotifyPropertyChanged
    {
        private string _Title;
        private int _ID;
        private int _Group_ID;
        private bool _IsExpanded;
        private bool _IsSelected;
        private bool _IsGroup;
        private bool _IsVisible;
        private string _ImagePath;
        private int _Margin;
        private string _ArrowImagePath;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public int Group_ID
        {
            get { return _Group_ID; }
            set { _Group_ID = value; }
        }
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { _IsExpanded = value; }
        }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; }
        }
        public bool IsGroup
        {
            get { return _IsGroup; }
            set { _IsGroup = value; }
        }
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                // Same change check as elsewhere: re-setting the current value raises no event.
                if (!value.Equals(_IsVisible))
                {
                    _IsVisible = value;
                    this.NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public string ImagePath
        {
            get { return _ImagePath; }
            set { _ImagePath = value; }
        }
        public int Margin
        {
            get { return _Margin; }
            set { _Margin = value; }
        }
        /// <summary>
        /// Nothing recomputes this when IsExpanded or IsGroup changes later, and setting it raises
        /// no event. Code that toggles a group has to assign the matching arrow path itself.
        /// </summary>
        public string ArrowImagePath
        {
            get { return _ArrowImagePath; }
            set { _ArrowImagePath = value; }
        }

        /// <summary>
        /// Leaves ArrowImagePath null, whereas the full constructor sets it to an empty string for
        /// non-group rows.
        /// </summary>
        public TopicFlat()
        { }

        public TopicFlat(string sTitle, int iID, int iGroup_ID, bool bIsExpanded, bool bIsSelected,
                            bool bIsGroup, bool bIsVisible, string sImagePath, int iMargin)
        {
            Title = sTitle;
            ID = iID;
            Group_ID = iGroup_ID;
            IsExpanded = bIsExpanded;
            IsSelected = bIsSelected;
            IsGroup = bIsGroup;
            // Goes through the notifying setter, but no handler can be attached yet during
            // construction. Passing false leaves the default field unchanged.
            IsVisible = bIsVisible;
            ImagePath = sImagePath;
            Margin = iMargin;

            // A group that starts expanded gets the expanded arrow, and a collapsed group gets the
            // collapsed arrow. A non-group row gets an empty path whatever bIsExpanded says.
            if (bIsGroup)
            {
                if (bIsExpanded)
                {
                    ArrowImagePath = MainViewModel.ArrowImagePathExpanded;
                }
                else
                {
                    ArrowImagePath = MainViewModel.ArrowImagePathCollapsed;
                }
            }
            else
            {
                ArrowImagePath = "";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises only when a handler is attached. In this class it is called solely from the
        /// IsVisible setter.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
