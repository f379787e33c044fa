// Stand-in for Stylet's Screen, IScreen and Conductor (Stylet can't be had here): only the members that RTKBase calls.
// It holds no WPF type, so view models can be built and closed without WPF.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Stylet
{
    public interface IScreen : INotifyPropertyChanged
    {
        string DisplayName { get; set; }

        Task<bool> CanCloseAsync();

        /// <summary>
        /// Called by the window manager once the view has closed, and by a conductor for its items.
        /// </summary>
        void Close();
    }

    public class Screen : IScreen
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { SetAndNotify(ref _displayName, value); }
        }

        /// <summary>
        /// The view that the window manager made for this screen.
        /// </summary>
        public object View { get; internal set; }

        internal void ViewLoaded() => OnViewLoaded();

        protected virtual void OnViewLoaded() { }

        protected virtual void OnClose() { }

        void IScreen.Close() => OnClose();

        public virtual Task<bool> CanCloseAsync() => Task.FromResult(true);

        protected void NotifyOfPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(((MemberExpression)property.Body).Member.Name);
        }

        protected bool SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyOfPropertyChange(propertyName);
            return true;
        }
    }

    public static class Conductor<T> where T : class
    {
        public static class Collection
        {
            /// <summary>
            /// Holds several items, one of them active; closing it closes all of them.
            /// </summary>
            public class OneActive : Screen
            {
                public ObservableCollection<T> Items { get; } = new ObservableCollection<T>();

                T _activeItem;
                public T ActiveItem
                {
                    get { return _activeItem; }
                    private set { SetAndNotify(ref _activeItem, value); }
                }

                public void ActivateItem(T item)
                {
                    if (!Items.Contains(item))
                        Items.Add(item);
                    ActiveItem = item;
                }

                protected override void OnClose()
                {
                    foreach (var item in Items.OfType<IScreen>())
                        item.Close();
                    base.OnClose();
                }
            }
        }
    }
}
