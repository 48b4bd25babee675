/*
 * Gives callers one shared view of the LEDs exposed by vendor APIs, and decides which of several
 * live instances may write colors. Create works under a static lock: it filters and initializes
 * the shared vendor API objects, builds an instance over their devices, and gives that instance
 * control, firing AccessLost on the previous holder and AccessAquired on the new one. Every color
 * write and the UpdateInterval setter first check HasAccess. Dispose passes control to the
 * remaining instance with the lowest ticket, and only when no instance remains are the vendor APIs
 * released. Reads and queries go through an LedEnumerator, whose flat LED indices follow API, then
 * device, then LED order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Interaction.Modules.LedControl.Drawing;
using Tobii.EyeX.Interaction.Modules.LedControl.Device;
using Tobii.EyeX.Interaction.Modules.LedControl.Device.AlienFx;
using Tobii.EyeX.Interaction.Modules.LedControl.Device.GSdk;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    public sealed class LedControl : ILedControl
    {
        /// <summary>
        /// Raised on this instance when it becomes the holder of control, either from Create or
        /// when an earlier holder is disposed, with this instance as sender.
        /// </summary>
        public event EventHandler<EventArgs> AccessAquired;
        public event EventHandler<EventArgs> AccessLost;

        public static readonly TimeSpan UpdateIntervalDirect = TimeSpan.FromMilliseconds(-1);
        public const AntiAliasingFilter DefaultPixelFilter = AntiAliasingFilter.NearestPointFilter;

        /// <summary>
        /// Vendor APIs that passed the filter in Create for this instance. On the public Create
        /// path these objects are the shared cached ones, so interval and update calls made here
        /// reach every instance using them.
        /// </summary>
        private readonly ILedApiAbstraction[] _apis;
        /// <summary>
        /// Flat index over the devices of _apis, built at construction. Dispose sets it to null,
        /// after which the members that read it throw NullReferenceException.
        /// </summary>
        private ILedEnumerator _enumerator;
        private bool _disposed;
        /// <summary>
        /// Creation order number: a lower value means an earlier Create, and that instance wins
        /// when control is handed on.
        /// </summary>
        private readonly int _accessRequestTicket;

        /// <summary>
        /// The one instance whose writes are accepted; null before the first Create and once every
        /// instance has been disposed.
        /// </summary>
        private static LedControl _instanceCurrentlyInControl;

        /// <summary>
        /// Live instances, kept until each is disposed; whether any remain decides if the shared
        /// APIs can be released.
        /// </summary>
        private static readonly List<LedControl> InstanceThatHaveRequestedControl =
            new List<LedControl>();

        private static CyberelLedApiAbstraction _cyberel;
        private static LogitechLedApiAbstraction _logitech;
        /// <summary>
        /// Guards every static field in this class; Create raises its events only after leaving
        /// this lock.
        /// </summary>
        private static readonly object SharedLock = new object();
        private static List<ILedApiAbstraction> _vendorApiInstances;
        /// <summary>
        /// Every vendor API that any instance has used; they are released and forgotten together
        /// once no instance holds control.
        /// </summary>
        private static readonly HashSet<ILedApiAbstraction> UsedApiInstances = new HashSet<ILedApiAbstraction>();
        /// <summary>
        /// Next ticket to hand out; it is read and incremented only inside SharedLock in Create.
        /// </summary>
        private static int _ticket = 0;
        private static IDeviceDiscovery _deviceDiscoveryProvider;

        /// <summary>
        /// A null configuration accepts every vendor and product, and the vendor API objects come
        /// from the shared cache.
        /// </summary>
        public static LedControl Create(LedControlConfiguration configuration = null)
        {
            return Create(configuration ?? LedControlConfiguration.AllVendorsAllProductsEnabled, null);
        }

        /// <summary>
        /// Lazily creates the default discovery and refreshes it once, when it is made; a provider
        /// set earlier through SetCustomDeviceDiscovery is returned as given. Callers hold
        /// SharedLock.
        /// </summary>
        private static IDeviceDiscovery GetOrCreateDeviceDiscovery()
        {
            if(_deviceDiscoveryProvider == null)
            {
                _deviceDiscoveryProvider = new DeviceDiscovery();
                _deviceDiscoveryProvider.Refresh();
            }
            return _deviceDiscoveryProvider;
        }

        /// <summary>
        /// Passing apis lets a caller supply its own vendor objects instead of the cached ones;
        /// with a null configuration on this path, no vendor is filtered out.
        /// </summary>
        internal static LedControl Create(LedControlConfiguration configuration, IReadOnlyList<ILedApiAbstraction> apis)
        {
            LedControl instance, oldInstance;

            lock(SharedLock)
            {
                if(apis == null)
                {
                    apis = GetOrCreateApiInstances();
                }

                var usedApis = new List<ILedApiAbstraction>(apis.Count);
                // creates valid api instances for every REAl vendor enabled, if we don't have any instance of a vendor we create one.
                foreach(var api in apis)
                {
                    // A vendor that throws while being checked or initialized is left out of this
                    // instance, and the remaining vendors are still tried.
                    try
                    {
                        if(configuration != null && !configuration.AcceptVendor(api.VendorId))
                        {
                            continue;
                        }

                        if(!api.IsSupported())
                        {
                            continue;
                        }

                        // Each shared API object is initialized once; later instances reuse it as
                        // it is, with the discovery provider it first received.
                        if(!api.IsInitialized)
                        {
                            api.Initialize(configuration, GetOrCreateDeviceDiscovery());
                        }

                        usedApis.Add(api);
                    }
                    catch(VendorSpecificDeviceException)
                    {
                        // ignore failing vendor
                    }
                    catch(Exception)
                    {
                        // ignore failing vendor
                    }
                }

                // Create new instance
                instance = new LedControl(_ticket++, usedApis);
                // Recorded so that ReleaseSharedResources can release these APIs when the last
                // instance goes away.
                UsedApiInstances.UnionWith(usedApis);
                InstanceThatHaveRequestedControl.Add(instance);

                // Get old instance holding access control
                oldInstance = _instanceCurrentlyInControl;
                // The newest instance takes control unconditionally, even from a holder that is
                // still in use; for example, with tickets 0 and 1 alive and 1 in control, creating
                // ticket 2 moves control to 2.
                _instanceCurrentlyInControl = instance;
            }
            
            // do events
            oldInstance?.FireAccessLost();
            // Both events are raised after the lock is released, so their handlers run without
            // SharedLock held.
            instance?.FireAccessAquired();

            return instance;
        }

        /// <summary>
        /// Null keeps the existing provider, creating and refreshing the default one if none
        /// exists. A non-null provider replaces it without being refreshed here, and only vendors
        /// initialized afterwards receive it.
        /// </summary>
        public static void SetCustomDeviceDiscovery(IDeviceDiscovery deviceDiscovery)
        {
            lock(SharedLock)
            {
                if (deviceDiscovery == null) {
                    GetOrCreateDeviceDiscovery();
                }
                else {
                    _deviceDiscoveryProvider = deviceDiscovery;
                }
            }
        }

        /// <summary>
        /// Re-enumerates all known devices.
        /// </summary>
        /// <returns>true if any device was added or removed, false otherwise</returns>
        public static bool RefreshDevices()
        {
            IDeviceDiscovery discovery;
            lock(SharedLock)
            {
                discovery = GetOrCreateDeviceDiscovery();
            }
            // The provider is fetched under the lock but refreshed outside it, so a slow refresh
            // does not hold SharedLock while Create or Dispose wait.
            return discovery.Refresh();
        }

        /// <summary>
        /// True if this instance of LedControl has access to underlying LED devices
        /// </summary>
        /// <seealso cref="AccessAquired"/>
        /// <seealso cref="AccessLost"/>
        public bool HasAccess()
        {
            // CompareExchange stores this only when the field already equals this, so it never
            // changes the holder; it acts as an atomic read of the current holder, compared by
            // reference.
            return Interlocked.CompareExchange(ref _instanceCurrentlyInControl, this, this) == this;
        }

        /// <summary>
        /// A second call returns at once. If other instances remain, control may pass to the
        /// earliest of them; if none remain, the shared vendor APIs are released. Handlers are
        /// cleared last, so this instance still receives its own AccessLost during a transfer.
        /// </summary>
        public void Dispose()
        {
            if(_disposed)
            {
                return;
            }

            _disposed = true;

            if(!TransferAccessControl())
            {
                ReleaseSharedResources();
            }

            _enumerator = null;
            AccessAquired = null;
            AccessLost = null;
        }

        public int LedCount
        {
            get { return _enumerator.Leds.Count; }
        }

        public int DeviceCount
        {
            get { return _enumerator.Devices.Count; }
        }

        /// <summary>
        /// Returns a new LedInfo built from the LED's id, properties and current color; an
        /// out-of-range index gives null and false.
        /// </summary>
        public bool GetLedInfo(int ledIndex, out LedInfo info)
        {
            if(ledIndex >= 0 && ledIndex < _enumerator.Leds.Count)
            {
                var item = _enumerator.Leds[ledIndex];
                info = new LedInfo(item.Id, item.Properties, item.Color);
                return true;
            }
            info = null;
            return false;
        }

        public bool GetDeviceInfo(int deviceIndex, out LedDeviceInfo info)
        {
            if(deviceIndex >= 0 && deviceIndex < _enumerator.Devices.Count)
            {
                var item = _enumerator.Devices[deviceIndex];
                info = new LedDeviceInfo(item.Description, item.Property);
                return true;
            }
            info = null;

            return false;
        }

        /// <summary>
        /// Clears from the mask the bits of each device in turn and succeeds once no bit is left,
        /// so the requested bits may be spread over several devices. Example: mask A|B, a first
        /// device with A leaves B, and a second with B leaves zero, giving true. With no devices
        /// the result is false, even for an empty mask.
        /// </summary>
        public bool HasDevice(LedDeviceProperty deviceMask)
        {
            foreach(var device in _enumerator.Devices)
            {
                deviceMask &= ~device.Property;
                if(deviceMask == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public TimeSpan UpdateInterval
        {
            // The slowest interval among APIs that have at least one device; zero when none do.
            get
            {
                var result = TimeSpan.Zero;
                foreach(var api in _apis)
                {
                    if(api.Devices.Count > 0 && api.UpdateInterval > result)
                    {
                        result = api.UpdateInterval;
                    }
                }

                return result;
            }
            // Only the holder of control may change the interval; the value is then written to
            // every API of this instance, including ones that have no devices.
            set
            {
                if(!HasAccess())
                    throw new Exception("Cannot change update interval when instance do not have access to underlying devices");

                foreach(var api in _apis)
                {
                    // Every vendor is checked before any is changed, so a rejected value leaves
                    // all intervals as they were. The message reports the hint in total
                    // milliseconds.
                    if(api.UpdateIntervalHint > value)
                        throw new VendorSpecificDeviceException("At least one device do not support an update interval shorter than " + api.UpdateIntervalHint.TotalMilliseconds + " milliseconds");
                }

                foreach(var api in _apis)
                {
                    api.UpdateInterval = value;
                }
            }
        }

        public TimeSpan UpdateIntervalHint
        {
            // The largest hint over all APIs, counting those without devices, unlike the
            // UpdateInterval getter; zero when there are no APIs.
            get {
                var hint = TimeSpan.Zero;
                foreach (var api in _apis)
                {
                    var apiHint = api.UpdateIntervalHint;
                    if (apiHint > hint)
                        hint = apiHint;
                }

                return hint;
            }
        }

        /// <summary>
        /// Lazy: the masks are tested only as the caller iterates the result.
        /// </summary>
        public IEnumerable<int> EnumerateLeds(LedDeviceProperty deviceMask, LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            return _enumerator.EnumerateQueryLeds(deviceMask, ledMask, comparisonMethod);
        }

        public IReadOnlyList<int> QueryLeds(LedDeviceProperty deviceMask, LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            return _enumerator.QueryLeds(deviceMask, ledMask, comparisonMethod);
        }

        public IReadOnlyList<int> QueryLeds(LedDeviceProperty deviceMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            return _enumerator.QueryLeds(deviceMask, comparisonMethod);
        }

        public IReadOnlyList<int> QueryLeds(LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            return _enumerator.QueryLeds(ledMask, comparisonMethod);
        }

        /// <summary>
        /// An out-of-range index gives Color.Empty and false.
        /// </summary>
        public bool GetColor(int ledIndex, out Color color)
        {
            if(ledIndex >= 0 && ledIndex < _enumerator.Leds.Count)
            {
                color = _enumerator.Leds[ledIndex].Color;
                return true;
            }

            color = Color.Empty;

            return false;
        }

        /// <summary>
        /// The end index is exclusive. Example: start 2 and end 5 give the colors of LEDs 2, 3 and
        /// 4; a start equal to the end gives an empty array and true. A rejected range gives an
        /// empty array, not null.
        /// </summary>
        public bool GetColor(int ledStartIndex, int ledEndIndex, out Color[] color)
        {
            int count = ledEndIndex - ledStartIndex;
            if((ledStartIndex >= 0 && ledStartIndex <= ledEndIndex) && ledEndIndex <= _enumerator.Leds.Count)
            {
                color = new Color[count];

                int j = 0;

                for(int i = ledStartIndex; i < ledEndIndex; i++)
                {
                    j = i - ledStartIndex;
                    color[j] = _enumerator.Leds[i].Color;
                }

                return true;
            }

            color = new Color[0];

            return false;
        }

        /// <summary>
        /// The indices come from a lazy query, so the masks are tested while ToArray runs.
        /// </summary>
        public Color[] GetColors(LedDeviceProperty deviceMask, LedProperty ledMask, QueryComparisonMethod comparisonMethod)
        {
            var indices = _enumerator.EnumerateQueryLeds(deviceMask, ledMask, comparisonMethod);
            return indices.Select(index => _enumerator.Leds[index].Color).ToArray();
        }

        /// <summary>
        /// Copies all current colors in flat index order, the same order that SetColor(Color[])
        /// writes.
        /// </summary>
        public Color[] GetColors()
        {
            var count = _enumerator.Leds.Count;
            var colors = new Color[count];
            for(var i = 0; i < count; i++)
            {
                colors[i] = _enumerator.Leds[i].Color;
            }

            return colors;
        }

        /// <summary>
        /// Returns false without writing anything when this instance lacks control; each SetColor
        /// overload below keeps the same rule.
        /// </summary>
        public bool SetColor(Color color)
        {
            if(!HasAccess())
                return false;

            foreach(var led in _enumerator.Leds)
            {
                led.Color = color;
            }

            return true;
        }

        /// <summary>
        /// Every LED of each device whose property passes the predicate gets the color.
        /// </summary>
        public bool SetColor(Color color, LedDeviceProperty deviceMask, QueryComparisonMethod deviceMaskComparisonMethod = QueryComparisonMethod.Match)
        {
            if(!HasAccess())
                return false;

            foreach(var index in _enumerator.EnumerateQueryLeds(deviceMask, deviceMaskComparisonMethod))
            {
                _enumerator.Leds[index].Color = color;
            }

            return true;
        }

        public bool SetColor(Color color, LedProperty ledMask, QueryComparisonMethod ledMaskComparisonMethod = QueryComparisonMethod.Match)
        {
            if(!HasAccess())
                return false;

            foreach(var index in _enumerator.EnumerateQueryLeds(ledMask, ledMaskComparisonMethod))
            {
                _enumerator.Leds[index].Color = color;
            }

            return true;
        }

        public bool SetColor(Color color, LedDeviceProperty deviceMask, LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            if(!HasAccess())
                return false;

            foreach(var index in _enumerator.EnumerateQueryLeds(deviceMask, ledMask, comparisonMethod))
            {
                _enumerator.Leds[index].Color = color;
            }

            return true;
        }

        public bool SetColor(int ledIndex, Color color)
        {
            if(!HasAccess())
                return false;

            if(ledIndex < 0 || ledIndex >= _enumerator.Leds.Count)
            {
                return false;
            }

            _enumerator.Leds[ledIndex].Color = color;
            return true;
        }

        /// <summary>
        /// The end index is exclusive; a start at or past the end writes nothing but still returns
        /// true.
        /// </summary>
        public bool SetColor(int startIndex, int endIndex, Color color)
        {
            if(!HasAccess())
                return false;

            if(startIndex < 0)
            {
                return false;
            }

            if(endIndex > _enumerator.Leds.Count)
            {
                return false;
            }

            for(var i = startIndex; i < endIndex; i++)
            {
                _enumerator.Leds[i].Color = color;
            }

            return true;
        }

        /// <summary>
        /// An id that no LED carries still returns true, because the lookup is simply skipped; when
        /// several LEDs share an id, all of them get the color.
        /// </summary>
        public bool SetColor(LedId id, Color color)
        {
            if(!HasAccess())
                return false;

            if(!_enumerator.Contains(id))
            {
                return true;
            }

            foreach(var led in _enumerator[id])
            {
                led.Color = color;
            }

            return true;
        }

        /// <summary>
        /// Walks APIs, devices and LEDs in the same order the enumerator flattens them, so
        /// colors[i] lands on flat index i. Example: 10 LEDs and 4 colors set LEDs 0 to 3 and
        /// return true; 10 LEDs and 12 colors set all 10 and return false.
        /// </summary>
        public bool SetColor(Color[] colors)
        {
            if(!HasAccess())
                return false;

            var ledIndex = 0;

            foreach(var api in _apis)
            {
                foreach(var device in api.Devices)
                {
                    foreach(var led in device.Leds)
                    {
                        // The break leaves only the innermost loop, but the same test stops every
                        // later LED, so no read goes past the end of colors.
                        if(ledIndex > colors.Length - 1)
                            break;

                        led.Color = colors[ledIndex];
                        ledIndex += 1;
                    }
                }
            }

            return ledIndex == colors.Length;
        }


        /// <summary>
        /// Pairs a flat LED index with the color to write there.
        /// </summary>
        public struct ColorAssignment
        {
            public int Index;
            public Color Color;
        }

        /// <summary>
        /// Like the other SetColor overloads, this one checks HasAccess. Invalid indices are
        /// skipped while valid ones are still applied, and the result is false if any index was
        /// skipped.
        /// </summary>
        public bool SetColor(ColorAssignment[] colorAssignments)
        {
            if(!HasAccess())
                return false;

            if(colorAssignments == null)
                return false;

            bool result = true;

            int count = _enumerator.Leds.Count;
            for(var i = 0; i < colorAssignments.Length; i++)
            {
                var index = colorAssignments[i].Index;
                if(index < 0 || index >= count)
                {
                    result = false;
                    continue;
                }

                _enumerator.Leds[index].Color = colorAssignments[i].Color;
            }

            return result;
        }

        /// <summary>
        /// Applies indices and colors in step. If colors run out first, the pairs already applied
        /// stay and the result is false; surplus colors are ignored.
        /// </summary>
        public bool SetColor(IEnumerable<int> destination, IEnumerable<Color> color)
        {
            if(!HasAccess())
                return false;

            if (destination == null || color == null)
                return false;

            using (var e1 = destination.GetEnumerator())
            using (var e2 = color.GetEnumerator())
            {
                while (e1.MoveNext())
                {
                    if (e2.MoveNext())
                    {
                        _enumerator.Leds[e1.Current].Color = e2.Current;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Requests update of LEDs if valid for current device
        /// </summary>
        /// <returns>Returns if any device requested update</returns>
        public bool RequestUpdate()
        {
            if(!HasAccess())
            {
                return false;
            }

            // Every API is asked even after one fails; the result is true only when all succeed,
            // which includes the case of no APIs.
            bool result = true;

            foreach(var api in _apis)
            {
                if(!api.RequestUpdate())
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Snapshots the selected LEDs' colors and bounds, then hands LedGraphics one callback that
        /// writes the snapshot back and another that calls RequestUpdate. The LED selection is
        /// fixed at this call.
        /// </summary>
        public ILedGraphics CreateGraphics(
            LedDeviceProperty deviceMask = LedDeviceProperty.Any,
            LedProperty ledMask = LedProperty.Any,
            QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match,
            AntiAliasingFilter antiAliasingFilter = DefaultPixelFilter)
        {
            // The LED selection uses the given comparisonMethod.
            var leds = _enumerator.QueryLeds(deviceMask, ledMask, comparisonMethod)
                .Select(i => _enumerator.Leds[i])
                .ToList();

            var ledCount = leds.Count;
            // 'User space' bounds is the project of 'Tobii Space' onto a XY-plane
            var bounds = ComputeBounds(leds).Project(Vector3.Up);

            // Define 'user space' for each LED in 'Tobii Space'
            var userSpaceBounds = new Bounds[ledCount];

            // Copy global state of all LEDs, so we can restore it on dispose.
            var colors = new Color[ledCount];

            for(var i = 0; i < ledCount; i++)
            {
                // project each led into 'User space'
                userSpaceBounds[i] = leds[i].Bounds.Project(Vector3.Up);

                // copy color
                colors[i] = leds[i].Color;
            }

            // Restores colors only while this instance still holds control; after losing it, the
            // callback returns false and changes nothing.
            Func<bool> recoverGlobalState = () =>
            {
                if(!HasAccess())
                    return false;

                for(var i = 0; i < ledCount; i++)
                {
                    leds[i].Color = colors[i];
                }

                return true;
            };

            return new LedGraphics(bounds, userSpaceBounds, colors, recoverGlobalState, RequestUpdate, antiAliasingFilter);
        }

        private readonly object _lock = new object();

        /// <summary>
        /// The enumerator copies the device and LED lists once, here, so flat indices reflect the
        /// devices the APIs exposed when this instance was created.
        /// </summary>
        private LedControl(int ticket, IEnumerable<ILedApiAbstraction> apis)
        {
            _accessRequestTicket = ticket;
            _apis = apis.ToArray();
            _enumerator = new LedEnumerator(_apis.SelectMany(api => api.Devices));
        }

        /// <summary>
        /// Returns false only when no instance is left, which tells Dispose to release the shared
        /// APIs; otherwise it returns true. When this instance held control and others remain, the
        /// one with the lowest ticket takes over, and both events fire while SharedLock is held.
        /// </summary>
        private bool TransferAccessControl()
        {
            bool result;

            lock(SharedLock)
            {
                InstanceThatHaveRequestedControl.Remove(this);
                var count = InstanceThatHaveRequestedControl.Count;
                if(ReferenceEquals(_instanceCurrentlyInControl, this) && count > 0)
                {
                    InstanceThatHaveRequestedControl.Sort(new AccessControlComparer());
                    _instanceCurrentlyInControl = InstanceThatHaveRequestedControl[0];

                    FireAccessLost();
                    _instanceCurrentlyInControl?.FireAccessAquired();
                    result = true;
                }
                else if(count == 0)
                {
                    // No instance remains, so nobody holds control; this lets
                    // ReleaseSharedResources go ahead.
                    _instanceCurrentlyInControl = null;
                    result = false;
                }
                else
                {
                    // This instance did not hold control, so the current holder keeps it and the
                    // shared APIs stay in use.
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Orders instances by ascending ticket. Example: tickets 3 and 5 give -2, so ticket 3
        /// comes first and receives control.
        /// </summary>
        private class AccessControlComparer : IComparer<LedControl>
        {
            public int Compare(LedControl x, LedControl y)
            {
                return x._accessRequestTicket - y._accessRequestTicket;
            }
        }

        /// <summary>
        /// Takes flat indices and returns the box that encloses all of those LEDs' bounds; no
        /// indices give BoundingBox.Empty. Example: X ranges 0..2 and 1..5 give 0..5, and the Y and
        /// Z axes are combined the same way.
        /// </summary>
        public IBounds ComputeBounds(IEnumerable<int> enumerable)
        {
            using(var enumerator = enumerable.GetEnumerator())
            {
                if(!enumerator.MoveNext())
                {
                    return BoundingBox.Empty;
                }

                var bounds = _enumerator.Leds[enumerator.Current].Bounds;
                var minX = bounds.MinX;
                var maxX = bounds.MaxX;
                var minY = bounds.MinY;
                var maxY = bounds.MaxY;
                var minZ = bounds.MinZ;
                var maxZ = bounds.MaxZ;

                while(enumerator.MoveNext())
                {
                    var ledBounds = _enumerator.Leds[enumerator.Current].Bounds;

                    if(ledBounds.MinX < minX)
                    {
                        minX = ledBounds.MinX;
                    }
                    if(ledBounds.MaxX > maxX)
                    {
                        maxX = ledBounds.MaxX;
                    }

                    if(ledBounds.MinY < minY)
                    {
                        minY = ledBounds.MinY;
                    }
                    if(ledBounds.MaxY > maxY)
                    {
                        maxY = ledBounds.MaxY;
                    }

                    if(ledBounds.MinZ < minZ)
                    {
                        minZ = ledBounds.MinZ;
                    }
                    if(ledBounds.MaxZ > maxZ)
                    {
                        maxZ = ledBounds.MaxZ;
                    }
                }

                return new BoundingBox(minX, minY, minZ, maxX, maxY, maxZ);
            }
        }

        /// <summary>
        /// Computes the same per-axis union as the index-based overload, but over Led objects;
        /// CreateGraphics uses it.
        /// </summary>
        private static IBounds ComputeBounds(IEnumerable<Led> leds)
        {
            return ComputeBounds(leds.GetEnumerator());
        }

        private static IBounds ComputeBounds(IEnumerator<Led> leds)
        {
            if(!leds.MoveNext())
            {
                return BoundingBox.Empty;
            }

            var minX = leds.Current.Bounds.MinX;
            var maxX = leds.Current.Bounds.MaxX;
            var minY = leds.Current.Bounds.MinY;
            var maxY = leds.Current.Bounds.MaxY;
            var minZ = leds.Current.Bounds.MinZ;
            var maxZ = leds.Current.Bounds.MaxZ;

            while(leds.MoveNext())
            {
                var ledBounds = leds.Current.Bounds;

                if(ledBounds.MinX < minX)
                {
                    minX = ledBounds.MinX;
                }
                if(ledBounds.MaxX > maxX)
                {
                    maxX = ledBounds.MaxX;
                }

                if(ledBounds.MinY < minY)
                {
                    minY = ledBounds.MinY;
                }
                if(ledBounds.MaxY > maxY)
                {
                    maxY = ledBounds.MaxY;
                }

                if(ledBounds.MinZ < minZ)
                {
                    minZ = ledBounds.MinZ;
                }
                if(ledBounds.MaxZ > maxZ)
                {
                    maxZ = ledBounds.MaxZ;
                }
            }

            return new BoundingBox(minX, minY, minZ, maxX, maxY, maxZ);
        }

        /// <summary>
        /// Does nothing while any instance holds control; otherwise it calls Release on every API
        /// ever used and empties the set.
        /// </summary>
        private void ReleaseSharedResources()
        {
            lock(SharedLock)
            {
                if(_instanceCurrentlyInControl != null)
                {
                    return;
                }

                foreach(var api in UsedApiInstances)
                {
                    api.Release();
                }
                UsedApiInstances.Clear();
            }
        }

        /// <summary>
        /// Built once and cached. A vendor whose constructor throws is left out and, because the
        /// list is non-null from then on, is never tried again. Called with SharedLock held.
        /// </summary>
        private static IReadOnlyList<ILedApiAbstraction> GetOrCreateApiInstances()
        {
            if(_vendorApiInstances == null)
            {
                _vendorApiInstances = new List<ILedApiAbstraction>();
                if(_cyberel == null)
                {
                    try
                    {
                        _cyberel = new CyberelLedApiAbstraction();
                        _vendorApiInstances.Add(_cyberel);
                    }
                    catch(Exception)
                    {
                        // if exception, it means that cyberel is not supported, so do not add it to our list.
                    }
                }

                if(_logitech == null)
                {
                    try
                    {
                        _logitech = new LogitechLedApiAbstraction();
                        _vendorApiInstances.Add(_logitech);
                    }
                    catch(Exception)
                    {
                        // if exception, it means that logitech is not supported, so do not add it to our list.
                    }
                }
            }

            return _vendorApiInstances;
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread.
        /// </summary>
        private void FireAccessAquired()
        {
            AccessAquired?.Invoke(this, EventArgs.Empty);
        }

        private void FireAccessLost()
        {
            AccessLost?.Invoke(this, EventArgs.Empty);
        }
    }
}
