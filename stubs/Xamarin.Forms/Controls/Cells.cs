// Stand-in for Xamarin.Forms: cells, TableView and its sections (headless; Cell.OnTapped plays the user's tap).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum TableIntent
    {
        Menu,
        Settings,
        Form,
        Data
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        private readonly ObservableCollection<MenuItem> contextActions = new ObservableCollection<MenuItem>();
        private double height = -1;

        protected Cell()
        {
            contextActions.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (MenuItem item in e.OldItems)
                    {
                        if (item.Parent == this)
                        {
                            item.Parent = null;
                        }
                    }
                }
                foreach (var item in contextActions)
                {
                    item.Parent = this;
                }
            };
        }

        public event EventHandler Tapped;

        public IList<MenuItem> ContextActions => contextActions;

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public double Height
        {
            get => height;
            set
            {
                if (height == value)
                {
                    return;
                }
                height = value;
                OnPropertyChanged();
            }
        }

        /// <summary>The user taps the cell: raises Tapped (nothing when the cell is disabled).</summary>
        public virtual void OnTapped()
        {
            // Public here so a test can play a tap, where Xamarin.Forms keeps OnTapped protected
            // internal and its Cell version raises Tapped without checking IsEnabled.
            if (!IsEnabled)
            {
                return;
            }
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        private View view;

        public override IReadOnlyList<Element> LogicalChildren => view == null ? new Element[0] : new Element[] { view };

        public View View
        {
            get => view;
            set
            {
                if (view == value)
                {
                    return;
                }
                OnPropertyChanging();
                if (view != null)
                {
                    view.Parent = null;
                }
                view = value;
                if (view != null)
                {
                    view.Parent = this;
                }
                OnPropertyChanged();
                OnLogicalChildrenChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), default(string));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), default(string));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);
        /// <summary>
        /// Setting Command leaves IsEnabled alone in this stub, unlike Xamarin.Forms, whose
        /// TextCell sets IsEnabled from Command.CanExecute(CommandParameter) and updates it on
        /// CanExecuteChanged.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), default(ICommand));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), default(object));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color DetailColor
        {
            get => (Color)GetValue(DetailColorProperty);
            set => SetValue(DetailColorProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public override void OnTapped()
        {
            if (!IsEnabled)
            {
                return;
            }
            base.OnTapped();
            Command.ExecuteIfPossible(CommandParameter);
        }
    }

    public class SwitchCell : Cell
    {
        public static readonly BindableProperty OnProperty = BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SwitchCell)b).OnChanged?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchCell), default(string));

        public event EventHandler<ToggledEventArgs> OnChanged;

        public bool On
        {
            get => (bool)GetValue(OnProperty);
            set => SetValue(OnProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public class EntryCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryCell), default(string), BindingMode.TwoWay);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(EntryCell), default(string));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryCell), default(string));
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryCell), Keyboard.Default);

        public event EventHandler Completed;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        /// <summary>The user finishes typing (the Return key).</summary>
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class TableSectionBase : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TableSectionBase), default(string));

        protected TableSectionBase()
        {
        }

        protected TableSectionBase(string title)
        {
            Title = title;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }

    public abstract class TableSectionBase<T> : TableSectionBase, IList<T>, INotifyCollectionChanged where T : BindableObject
    {
        private readonly ObservableCollection<T> children = new ObservableCollection<T>();

        protected TableSectionBase()
        {
            children.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
        }

        protected TableSectionBase(string title) : base(title)
        {
            children.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => children.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => children[index];
            set => children[index] = value;
        }

        public void Add(T item) => children.Add(item);

        public void Add(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                children.Add(item);
            }
        }

        public void Clear() => children.Clear();

        public bool Contains(T item) => children.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => children.CopyTo(array, arrayIndex);

        public int IndexOf(T item) => children.IndexOf(item);

        public void Insert(int index, T item) => children.Insert(index, item);

        public bool Remove(T item) => item != null && children.Remove(item);

        public void RemoveAt(int index) => children.RemoveAt(index);

        public IEnumerator<T> GetEnumerator() => children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class TableSection : TableSectionBase<Cell>
    {
        public TableSection()
        {
        }

        public TableSection(string title) : base(title)
        {
        }
    }

    public sealed class TableRoot : TableSectionBase<TableSection>
    {
        public TableRoot()
        {
        }
    }

    [ContentProperty("Root")]
    public class TableView : View
    {
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(TableView), -1);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(TableView), false);

        private TableRoot root;
        private readonly List<TableSection> watchedSections = new List<TableSection>();
        private List<Cell> cells = new List<Cell>();

        public TableView() : this(null)
        {
        }

        public TableView(TableRoot root)
        {
            Root = root ?? new TableRoot();
        }

        public TableIntent Intent { get; set; } = TableIntent.Data;

        public TableRoot Root
        {
            get => root;
            set
            {
                if (root == value)
                {
                    return;
                }
                OnPropertyChanging();
                if (root != null)
                {
                    root.CollectionChanged -= OnModelChanged;
                }
                root = value;
                if (root != null)
                {
                    root.CollectionChanged += OnModelChanged;
                }
                OnModelChanged(null, null);
                OnPropertyChanged();
            }
        }

        public int RowHeight
        {
            get => (int)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }

        /// <summary>All cells of all sections, in display order.</summary>
        public IReadOnlyList<Cell> Cells => cells;

        public override IReadOnlyList<Element> LogicalChildren => cells.ToList<Element>();

        private void OnModelChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var section in watchedSections)
            {
                section.CollectionChanged -= OnModelChanged;
            }
            watchedSections.Clear();
            var now = new List<Cell>();
            if (root != null)
            {
                foreach (var section in root)
                {
                    section.CollectionChanged += OnModelChanged;
                    watchedSections.Add(section);
                    now.AddRange(section.Where(c => c != null));
                }
            }
            foreach (var old in cells.Except(now))
            {
                if (old.Parent == this)
                {
                    old.Parent = null;
                }
            }
            foreach (var cell in now)
            {
                if (cell.Parent != this)
                {
                    cell.Parent = this;
                }
            }
            cells = now;
            OnLogicalChildrenChanged();
        }
    }
}
