// Stand-in for XLabs (Ioc, Forms.Services, Forms.Mvvm, Data, Platform.Device, Platform.Services.Geolocation).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DrateRix.Stubs;
using Xamarin.Forms;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public interface IDependencyContainer
    {
        IDependencyContainer Register<T>(T instance) where T : class;
        IDependencyContainer Register<T>(Func<IResolver, T> factory) where T : class;
        IResolver GetResolver();
    }

    // A later registration of a type replaces the earlier one; factories run at each resolve.
    public class SimpleContainer : IDependencyContainer, IResolver
    {
        readonly Dictionary<Type, Func<IResolver, object>> _factories = new Dictionary<Type, Func<IResolver, object>>();

        public IDependencyContainer Register<T>(T instance) where T : class
        {
            return Register<T>(r => instance);
        }

        public IDependencyContainer Register<T>(Func<IResolver, T> factory) where T : class
        {
            lock (_factories)
                _factories[typeof(T)] = factory;
            return this;
        }

        public IResolver GetResolver()
        {
            return this;
        }

        public T Resolve<T>() where T : class
        {
            Func<IResolver, object> factory;
            lock (_factories)
                if (!_factories.TryGetValue(typeof(T), out factory))
                    return null;
            return (T)factory(this);
        }
    }

    public static class Resolver
    {
        static IResolver _resolver;

        public static void SetResolver(IResolver resolver)
        {
            _resolver = resolver;
        }

        public static T Resolve<T>() where T : class
        {
            return _resolver.Resolve<T>();
        }
    }
}

namespace XLabs.Forms.Services
{
    public interface INavigationService
    {
        Task PushAsync(Page page, bool animate);
    }

    public class NavigationService : INavigationService
    {
        readonly INavigation _navigation;

        public NavigationService(INavigation navigation)
        {
            _navigation = navigation;
        }

        public Task PushAsync(Page page, bool animate)
        {
            return _navigation.PushAsync(page, animate);
        }
    }
}

namespace XLabs.Data
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace XLabs.Forms.Mvvm
{
    using XLabs.Data;
    using XLabs.Forms.Services;
    using XLabs.Ioc;

    public class ViewModel : ObservableObject
    {
        bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        // Resolved at each use, so it follows the page registered at that moment.
        public INavigationService Navigation
        {
            get { return Resolver.Resolve<INavigationService>(); }
        }
    }

    public class BaseView : ContentPage
    {
    }
}

namespace XLabs.Platform.Device
{
    public interface IDevice
    {
        Task<bool> LaunchUriAsync(Uri uri);
    }

    // The phone: a launched uri (tel:, mailto:, http:) is shown on its screen.
    public class AndroidDevice : IDevice
    {
        public static IDevice CurrentDevice { get; } = new AndroidDevice();

        public Task<bool> LaunchUriAsync(Uri uri)
        {
            PhoneState.Show("opens " + uri.OriginalString);
            return Task.FromResult(true);
        }
    }
}

namespace XLabs.Platform.Services.Geolocation
{
    // The fix is a Xamarin.Forms.Maps.Position: callers import both namespaces and name Position.
    using Xamarin.Forms.Maps;

    /// <summary>
    /// Carries no error code in this stub, while XLabs' PositionErrorEventArgs has an Error
    /// property.
    /// </summary>
    public class PositionErrorEventArgs : EventArgs
    {
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        event EventHandler<PositionErrorEventArgs> PositionError;
        Task<Position> GetPositionAsync(int timeoutMilliseconds);
    }

    // Reads the phone's GPS; with the GPS off there is no fix.
    public class Geolocator : IGeolocator
    {
        public bool IsGeolocationAvailable
        {
            get { return true; }
        }

        public bool IsGeolocationEnabled
        {
            get { return PhoneState.Latitude.HasValue && PhoneState.Longitude.HasValue; }
        }

        public event EventHandler<PositionErrorEventArgs> PositionError;

        /// <summary>
        /// The timeout is ignored and the answer comes at once, while XLabs' Geolocator waits up to
        /// the timeout for a fix.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeoutMilliseconds)
        {
            double? latitude = PhoneState.Latitude, longitude = PhoneState.Longitude;
            if (!latitude.HasValue || !longitude.HasValue)
            {
                PositionError?.Invoke(this, new PositionErrorEventArgs());
                return Task.FromException<Position>(new InvalidOperationException("Position unavailable"));
            }
            return Task.FromResult(new Position(latitude.Value, longitude.Value));
        }
    }
}
