// Stand-in for the PC's Bluetooth LE radio (the Windows Bluetooth LE stack) and the devices in range,
// among them the Verasense sensor: a plain simulation, not the real stack, that the project's Bluetooth
// code runs against. Radio.Default has two Verasense sensors and one other device in range; while it
// runs, each device advertises every 300 ms and each connected sensor sends a packet every 10 ms.
// Tests and runs drive it through its public members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BluetoothLERadio
{
    public class Radio
    {
        private static readonly TimeSpan AdvertisementInterval = TimeSpan.FromMilliseconds(300);

        private readonly List<RadioDevice> devices = new List<RadioDevice>();
        private readonly List<RadioWatcher> watchers = new List<RadioWatcher>();

        public Radio(bool running, params RadioDevice[] devicesInRange)
        {
            devices.AddRange(devicesInRange);
            if (running)
            {
                new Thread(Run) { IsBackground = true }.Start();
            }
        }

        public static Radio Default { get; set; } = new Radio(true,
            new VerasenseSensor(0xC8_2B_96_10_4A_01, "Verasense"),
            new VerasenseSensor(0xC8_2B_96_10_4A_02, "Verasense"),
            new RadioDevice(0x5C_F3_70_8E_21_B7, "Heart Rate Band"));

        public bool IsPresent { get; set; } = true;

        public RadioDevice[] Devices
        {
            get { lock (devices) return devices.ToArray(); }
        }

        private RadioWatcher[] Watchers
        {
            get { lock (watchers) return watchers.ToArray(); }
        }

        public RadioWatcher CreateWatcher() => new RadioWatcher(this);

        /// <summary>A device comes into range.</summary>
        public void Add(RadioDevice device)
        {
            lock (devices) devices.Add(device);
            foreach (var watcher in Watchers)
            {
                watcher.ReportAdded(device);
            }
        }

        /// <summary>A device goes out of range: its link, if any, is lost.</summary>
        public void Remove(RadioDevice device)
        {
            lock (devices) devices.Remove(device);
            device.DropLink();
            foreach (var watcher in Watchers)
            {
                watcher.ReportRemoved(device);
            }
        }

        public void Advertise(RadioDevice device, short rawSignalStrengthInDBm, DateTimeOffset time)
        {
            foreach (var watcher in Watchers)
            {
                watcher.ReportAdvertisement(device, rawSignalStrengthInDBm, time);
            }
        }

        /// <summary>Connects once the device is in range, or gives up after the timeout.</summary>
        public async Task<bool> ConnectAsync(RadioDevice device, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            do
            {
                await Task.Delay(50).ConfigureAwait(false);
                if (Devices.Contains(device))
                {
                    return device.IsConnected = true;
                }
            }
            while (DateTime.UtcNow < deadline);
            return false;
        }

        internal void Watch(RadioWatcher watcher, bool active)
        {
            lock (watchers)
            {
                if (active)
                {
                    watchers.Add(watcher);
                }
                else
                {
                    watchers.Remove(watcher);
                }
            }
        }

        private void Run()
        {
            var random = new Random();
            var nextAdvertisement = DateTimeOffset.Now;
            while (true)
            {
                var now = DateTimeOffset.Now;
                if (now >= nextAdvertisement)
                {
                    nextAdvertisement = now + AdvertisementInterval;
                    foreach (var device in Devices)
                    {
                        Advertise(device, (short)random.Next(-80, -45), now);
                    }
                }
                foreach (var sensor in Devices.OfType<VerasenseSensor>())
                {
                    sensor.SendDuePackets(now);
                }
                Thread.Sleep(5);
            }
        }
    }

    /// <summary>A scan: reports the devices in range, that the first enumeration is complete, then changes and advertisements.</summary>
    public class RadioWatcher
    {
        private readonly Radio radio;

        internal RadioWatcher(Radio radio)
        {
            this.radio = radio;
        }

        public event Action<RadioDevice> Added;

        public event Action<RadioDevice> Removed;

        public event Action EnumerationCompleted;

        public event Action<RadioDevice, short, DateTimeOffset> Advertised;

        public void Start()
        {
            radio.Watch(this, true);
            foreach (var device in radio.Devices)
            {
                ReportAdded(device);
            }
            EnumerationCompleted?.Invoke();
        }

        public void Stop() => radio.Watch(this, false);

        internal void ReportAdded(RadioDevice device) => Added?.Invoke(device);

        internal void ReportRemoved(RadioDevice device) => Removed?.Invoke(device);

        internal void ReportAdvertisement(RadioDevice device, short rawSignalStrengthInDBm, DateTimeOffset time) => Advertised?.Invoke(device, rawSignalStrengthInDBm, time);
    }

    public class RadioDevice
    {
        public RadioDevice(ulong address, string name, params Guid[] services)
        {
            Address = address;
            Name = name;
            Services = services;
        }

        public ulong Address { get; }

        public string Name { get; }

        /// <summary>The GATT services the device offers.</summary>
        public Guid[] Services { get; }

        public bool IsPaired { get; private set; }

        public bool IsConnected { get; internal set; }

        /// <summary>A notification: the bytes and the time they were sent.</summary>
        public event Action<byte[], DateTimeOffset> Notified;

        /// <summary>The device dropped the link.</summary>
        public event Action LinkLost;

        public Task<bool> PairAsync()
        {
            IsPaired = true;
            return Task.FromResult(true);
        }

        public Task UnpairAsync()
        {
            IsPaired = false;
            return Task.CompletedTask;
        }

        public void Notify(byte[] data, DateTimeOffset time)
        {
            if (IsConnected)
            {
                Notified?.Invoke(data, time);
            }
        }

        public void DropLink()
        {
            if (IsConnected)
            {
                IsConnected = false;
                LinkLost?.Invoke();
            }
        }

        /// <summary>The PC closes the link: the session ends, with its subscriptions.</summary>
        public void Disconnect()
        {
            IsConnected = false;
            Notified = null;
            LinkLost = null;
        }
    }

    /// <summary>A Verasense sensor: each 10 ms a packet of its id (a counter) and twelve little-endian 16-bit measurements.</summary>
    public class VerasenseSensor : RadioDevice
    {
        public static readonly Guid SensorService = new Guid("7a3c0001-5f2e-4b8d-9c41-0e5a6b7c8d9e");
        private static readonly TimeSpan PacketInterval = TimeSpan.FromMilliseconds(10);

        private byte packetId;
        private DateTimeOffset? nextPacket;

        public VerasenseSensor(ulong address, string name) : base(address, name, SensorService) { }

        internal void SendDuePackets(DateTimeOffset now)
        {
            if (!IsConnected)
            {
                nextPacket = null;
                return;
            }
            var time = nextPacket ?? now;
            for (; time <= now; time += PacketInterval)
            {
                Notify(Measurement(time), time);
            }
            nextPacket = time;
        }

        private byte[] Measurement(DateTimeOffset time)
        {
            var packet = new byte[25];
            packet[0] = packetId++;
            var seconds = time.ToUnixTimeMilliseconds() / 1000.0;
            for (var i = 0; i < 12; i++)
            {
                var value = (short)(1000 * Math.Sin(seconds * (i + 1) / 4 + i));
                packet[1 + 2 * i] = (byte)value;
                packet[2 + 2 * i] = (byte)(value >> 8);
            }
            return packet;
        }
    }
}
