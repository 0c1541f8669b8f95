// Stand-in for Xamarin.Forms: ListView and DataTemplate (headless; one cell per item, TapItem/Refresh play the user).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Type type)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));
            LoadTemplate = () => Activator.CreateInstance(type);
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public Type Type { get; }

        public Func<object> LoadTemplate { get; set; }

        /// <summary>
        /// With no LoadTemplate this returns null, where Xamarin.Forms throws an
        /// InvalidOperationException.
        /// </summary>
        public object CreateContent() => LoadTemplate?.Invoke();
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), default(IEnumerable),
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild(true));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), default(DataTemplate),
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild(true));
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild(true));
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), default(DataTemplate),
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild(true));
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), default(object),
            propertyChanged: (b, o, n) => ((ListView)b).UpdateHeaderFooter());
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), default(DataTemplate),
            propertyChanged: (b, o, n) => ((ListView)b).UpdateHeaderFooter());
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), default(object),
            propertyChanged: (b, o, n) => ((ListView)b).UpdateHeaderFooter());
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), default(DataTemplate),
            propertyChanged: (b, o, n) => ((ListView)b).UpdateHeaderFooter());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), default(object), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n)));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), default(ICommand));
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);

        private sealed class Row
        {
            public object Group;
            public object Item;
            public Cell Cell;
        }

        private readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();
        private List<Row> rows = new List<Row>();
        private List<Row> groupHeaders = new List<Row>();
        private BindingBase groupDisplayBinding;
        private BindingBase groupShortNameBinding;
        private Element headerElement;
        private Element footerElement;

        public ListView()
        {
        }

        public ListView(ListViewCachingStrategy cachingStrategy)
        {
            // The strategy is only stored: one cell is still made per item, and cells are reused
            // only by Rebuild's match on item identity. In Xamarin.Forms, RecycleElement reuses
            // cells and swaps their BindingContext.
            CachingStrategy = cachingStrategy;
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public event EventHandler Refreshing;

        public ListViewCachingStrategy CachingStrategy { get; set; }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public bool IsGroupingEnabled
        {
            get => (bool)GetValue(IsGroupingEnabledProperty);
            set => SetValue(IsGroupingEnabledProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public BindingBase GroupDisplayBinding
        {
            get => groupDisplayBinding;
            set
            {
                groupDisplayBinding = value;
                OnPropertyChanged();
                Rebuild(true);
            }
        }

        public BindingBase GroupShortNameBinding
        {
            get => groupShortNameBinding;
            set
            {
                groupShortNameBinding = value;
                OnPropertyChanged();
            }
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        public object Footer
        {
            get => GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        public DataTemplate FooterTemplate
        {
            get => (DataTemplate)GetValue(FooterTemplateProperty);
            set => SetValue(FooterTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }

        public int RowHeight
        {
            get => (int)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public SeparatorVisibility SeparatorVisibility
        {
            get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty);
            set => SetValue(SeparatorVisibilityProperty, value);
        }

        /// <summary>One cell per item in display order (for grouped lists the items of all groups); BindingContext = item.</summary>
        public IReadOnlyList<Cell> CreatedCells => rows.Select(r => r.Cell).ToList();

        /// <summary>One header cell per group (grouped lists only), in the order of the groups.</summary>
        public IReadOnlyList<Cell> CreatedGroupHeaders => groupHeaders.Select(r => r.Cell).ToList();

        /// <summary>The element shown as header or footer (a view given directly or made from the template).</summary>
        public Element HeaderElement => headerElement;

        public Element FooterElement => footerElement;

        /// <summary>Header, then per group its header cell and item cells (or just the item cells), then footer.</summary>
        public override IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                var list = new List<Element>();
                if (headerElement != null)
                {
                    list.Add(headerElement);
                }
                if (IsGroupingEnabled)
                {
                    foreach (var header in groupHeaders)
                    {
                        list.Add(header.Cell);
                        list.AddRange(rows.Where(r => ReferenceEquals(r.Group, header.Group)).Select(r => r.Cell));
                    }
                }
                else
                {
                    list.AddRange(rows.Select(r => r.Cell));
                }
                if (footerElement != null)
                {
                    list.Add(footerElement);
                }
                return list;
            }
        }

        /// <summary>The group object a created cell belongs to (null for ungrouped lists or foreign cells).</summary>
        public object GroupOf(Cell cell) => rows.FirstOrDefault(r => r.Cell == cell)?.Group;

        /// <summary>The user taps the row of an item: selects it (ItemSelected), calls the cell's OnTapped and raises ItemTapped.</summary>
        public bool TapItem(object item)
        {
            var row = rows.FirstOrDefault(r => Equals(r.Item, item));
            if (row == null || !IsEnabled || !row.Cell.IsEnabled)
            {
                return false;
            }
            SelectedItem = row.Item;
            row.Cell.OnTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(row.Group, row.Item));
            return true;
        }

        /// <summary>The user pulls to refresh: sets IsRefreshing, runs RefreshCommand and raises Refreshing.</summary>
        public bool Refresh()
        {
            var command = RefreshCommand;
            if (!IsEnabled || !IsPullToRefreshEnabled || IsRefreshing || (command != null && !command.CanExecute(null)))
            {
                return false;
            }
            IsRefreshing = true;
            command?.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void BeginRefresh()
        {
            if (IsRefreshing)
            {
                return;
            }
            IsRefreshing = true;
            RefreshCommand?.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void EndRefresh()
        {
            IsRefreshing = false;
        }

        private void UpdateHeaderFooter()
        {
            headerElement = Replace(headerElement, Header, HeaderTemplate);
            footerElement = Replace(footerElement, Footer, FooterTemplate);
            OnLogicalChildrenChanged();
        }

        private Element Replace(Element current, object value, DataTemplate template)
        {
            Element next = value as Element;
            if (next == null && value != null && template != null)
            {
                next = template.CreateContent() as Element;
                if (next != null)
                {
                    next.BindingContext = value;
                }
            }
            else if (next == null && value != null)
            {
                next = new Label { Text = value.ToString() };
            }
            if (current != null && current != next && current.Parent == this)
            {
                current.Parent = null;
            }
            if (next != null)
            {
                next.Parent = this;
            }
            return next;
        }

        private void Rebuild(bool reset, object resetGroup = null)
        {
            foreach (var ncc in watched)
            {
                ncc.CollectionChanged -= OnSourceCollectionChanged;
            }
            watched.Clear();

            var reusable = new Dictionary<object, Queue<Row>>(ReferenceEqualityComparer.Instance);
            if (!reset)
            {
                foreach (var row in rows.Where(r => r.Item != null && !(resetGroup != null && ReferenceEquals(r.Group, resetGroup))))
                {
                    if (!reusable.TryGetValue(row.Item, out var queue))
                    {
                        reusable[row.Item] = queue = new Queue<Row>();
                    }
                    queue.Enqueue(row);
                }
            }
            var oldRows = rows.Concat(groupHeaders).ToList();
            var newRows = new List<Row>();
            var newHeaders = new List<Row>();

            var source = ItemsSource;
            if (source is INotifyCollectionChanged sourceNcc)
            {
                sourceNcc.CollectionChanged += OnSourceCollectionChanged;
                watched.Add(sourceNcc);
            }
            if (source != null)
            {
                foreach (var entry in source.Cast<object>().ToList())
                {
                    if (!IsGroupingEnabled)
                    {
                        newRows.Add(TakeOrCreate(reusable, null, entry));
                        continue;
                    }
                    var header = (reset || ReferenceEquals(entry, resetGroup) ? null : groupHeaders.FirstOrDefault(r => ReferenceEquals(r.Group, entry)))
                                 ?? new Row { Group = entry, Cell = CreateGroupHeader(entry) };
                    newHeaders.Add(header);
                    if (entry is INotifyCollectionChanged groupNcc)
                    {
                        groupNcc.CollectionChanged += OnSourceCollectionChanged;
                        watched.Add(groupNcc);
                    }
                    if (entry is IEnumerable items && !(entry is string))
                    {
                        foreach (var item in items.Cast<object>().ToList())
                        {
                            newRows.Add(TakeOrCreate(reusable, entry, item));
                        }
                    }
                }
            }

            var kept = new HashSet<Cell>(newRows.Concat(newHeaders).Select(r => r.Cell));
            foreach (var old in oldRows)
            {
                if (!kept.Contains(old.Cell) && old.Cell.Parent == this)
                {
                    old.Cell.Parent = null;
                }
            }
            rows = newRows;
            groupHeaders = newHeaders;
            OnLogicalChildrenChanged();
        }

        private Row TakeOrCreate(Dictionary<object, Queue<Row>> reusable, object group, object item)
        {
            if (item != null && reusable.TryGetValue(item, out var queue) && queue.Count > 0)
            {
                var row = queue.Dequeue();
                row.Group = group;
                return row;
            }
            return new Row { Group = group, Item = item, Cell = CreateCell(item, ItemTemplate) };
        }

        private Cell CreateCell(object item, DataTemplate template)
        {
            Cell cell;
            if (template != null)
            {
                var content = template.CreateContent();
                // A template that yields a View rather than a Cell is wrapped in a ViewCell here,
                // where Xamarin.Forms casts the content to Cell and throws an
                // InvalidCastException.
                cell = content as Cell ?? new ViewCell { View = content as View };
            }
            else
            {
                cell = new TextCell { Text = item?.ToString() };
            }
            // The item is set before the parent so the cell never sees the list's own BindingContext.
            cell.BindingContext = item;
            cell.Parent = this;
            return cell;
        }

        private Cell CreateGroupHeader(object group)
        {
            Cell cell;
            if (GroupHeaderTemplate != null)
            {
                var content = GroupHeaderTemplate.CreateContent();
                // As with item cells, a View from the template is wrapped in a ViewCell rather
                // than failing the cast to Cell as it does in Xamarin.Forms.
                cell = content as Cell ?? new ViewCell { View = content as View };
            }
            else
            {
                var textCell = new TextCell();
                if (GroupDisplayBinding != null)
                {
                    textCell.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
                }
                cell = textCell;
            }
            cell.BindingContext = group;
            cell.Parent = this;
            return cell;
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool reset = e.Action == NotifyCollectionChangedAction.Reset;
            if (reset && ReferenceEquals(sender, ItemsSource))
            {
                Rebuild(true);
            }
            else
            {
                Rebuild(false, reset ? sender : null);
            }
        }
    }
}
