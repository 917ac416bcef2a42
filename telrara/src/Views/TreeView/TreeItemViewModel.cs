using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using telrara.Objects;

namespace telrara.Views.TreeView
{
    /// <summary> A node shown by MultiSelectTreeView: its text, object, children and state. </summary>
    public class TreeItemViewModel : INotifyPropertyChanged
    {
        private string _displayName;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isGrayed;
        private VerticalAlignment _insertSelectionMarkerPosition = VerticalAlignment.Top;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="parent"> The parent node; null for the root. </param>
        /// <param name="isExpanded"> Whether the node starts expanded. </param>
        public TreeItemViewModel(TreeItemViewModel parent, bool isExpanded)
        {
            Parent = parent;
            _isExpanded = isExpanded;
        }

        public TreeItemViewModel Parent { get; }

        public ObservableCollection<TreeItemViewModel> Children { get; } = new ObservableCollection<TreeItemViewModel>();

        public IObject Tag { get; set; }

        public string DisplayName
        {
            get => _displayName;
            set => set(ref _displayName, value, nameof(DisplayName));
        }

        /// <summary> Expanding a node expands its ancestors too, so it can be seen. </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                set(ref _isExpanded, value, nameof(IsExpanded));
                if (value && Parent != null && !Parent.IsExpanded)
                    Parent.IsExpanded = true;
            }
        }

        /// <summary> Sets this node's expansion only. </summary>
        public void SetExpandedState(bool isExpanded)
        {
            set(ref _isExpanded, isExpanded, nameof(IsExpanded));
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => set(ref _isSelected, value, nameof(IsSelected));
        }

        /// <summary> Shown dimmed (a switched-off object). </summary>
        public bool IsGrayed
        {
            get => _isGrayed;
            set => set(ref _isGrayed, value, nameof(IsGrayed));
        }

        /// <summary> Where a dragged node would go: above (Top) or below (Bottom) this one. </summary>
        public VerticalAlignment InsertSelectionMarkerPosition
        {
            get => _insertSelectionMarkerPosition;
            set => set(ref _insertSelectionMarkerPosition, value, nameof(InsertSelectionMarkerPosition));
        }

        private void set<T>(ref T field, T value, string name)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
