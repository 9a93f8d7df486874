// The Android device stand-in: the platform services that the Android head gives Xamarin.Forms,
// around a main-thread loop with its own SynchronizationContext.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DroidHost
{
    /// <summary>
    /// The main thread's queue. Async void methods count as running operations until they end.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        private readonly Queue<Action> FFronta = new Queue<Action>();
        private readonly Thread FVlakno = Thread.CurrentThread;
        private int FOperace;

        public bool Ukonceno { get; set; }
        public bool JeHlavniVlakno => Thread.CurrentThread == FVlakno;
        public bool BeziOperace => Volatile.Read(ref FOperace) > 0;

        public override void Post(SendOrPostCallback ACallback, object AState) => Pridej(() => ACallback(AState));

        public override void Send(SendOrPostCallback ACallback, object AState)
        {
            if (JeHlavniVlakno)
            {
                ACallback(AState);
                return;
            }
            using (ManualResetEventSlim oHotovo = new ManualResetEventSlim())
            {
                Pridej(() => { try { ACallback(AState); } finally { oHotovo.Set(); } });
                oHotovo.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref FOperace);
        public override void OperationCompleted() => Interlocked.Decrement(ref FOperace);

        public void Pridej(Action AAkce)
        {
            lock (FFronta)
            {
                FFronta.Enqueue(AAkce);
                Monitor.Pulse(FFronta);
            }
        }

        /// <summary>
        /// Runs one queued action, waiting for it up to AMs; false when none came.
        /// </summary>
        public bool ProvedJednu(int AMs)
        {
            Action oAkce;
            lock (FFronta)
            {
                if ((FFronta.Count == 0) && !Monitor.Wait(FFronta, AMs))
                    return false;
                oAkce = FFronta.Dequeue();
            }
            oAkce();
            return true;
        }
    }

    public class PlatformServices : IPlatformServices
    {
        private readonly MainLoop FLoop;

        public PlatformServices(MainLoop ALoop)
        {
            FLoop = ALoop;
        }

        public bool IsInvokeRequired => !FLoop.JeHlavniVlakno;
        /// <summary>
        /// This is always Light, whatever the device's theme setting, which Android reports.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action AAction) => FLoop.Pridej(AAction);

        /// <summary>
        /// This ticker never fires, so animations driven by it get no frames. Android's ticker runs
        /// with the display.
        /// </summary>
        public Ticker CreateTicker() => new NullTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string AInput) => GetMD5Hash(AInput);

        public string GetMD5Hash(string AInput) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(AInput)));

        public double GetNamedSize(NamedSize ASize, Type ATargetElementType, bool AUseOldSizes)
        {
            switch (ASize)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default. Android maps named colors to system colors.
        /// </summary>
        public Color GetNamedColor(string AName) => Color.Default;

        /// <summary>
        /// Android loads the stream. Here this call always throws, as does the isolated storage
        /// call below.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri AUri, CancellationToken ACancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// The URI is ignored. Android opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri AUri)
        {
        }

        /// <summary>
        /// The callback runs on the main thread after each interval until it returns false.
        /// </summary>
        public void StartTimer(TimeSpan AInterval, Func<bool> ACallback)
        {
            Timer oTimer = null;
            oTimer = new Timer(_ => FLoop.Pridej(() =>
            {
                if (ACallback())
                    oTimer.Change(AInterval, Timeout.InfiniteTimeSpan);
                else
                    oTimer.Dispose();
            }), null, AInterval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => FLoop.Ukonceno = true;

        /// <summary>
        /// Every view measures 100 by 20, whatever its content and constraints, unlike Android's
        /// renderers, which measure the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement AView, double AWidthConstraint, double AHeightConstraint) => new SizeRequest(new Size(100, 20));

        private class NullTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }

    public class DroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(720, 1280);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 2;
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
