// Stand-in for System.Management (Windows WMI), which only works on Windows, holding only the
// members CALRORIX calls. It stands in for volume-arrival events: Start() watches the folder named
// by the environment variable VOLUME_WATCH_DIR (default /media; nothing happens if it does not
// exist) and raises EventArrived, on a background thread, once for each folder that appears in it,
// with DriveName = that folder's full path. It waits until the folder's content stops changing,
// so a card that is being copied in is complete when the program checks its files.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string query)
        {
        }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; } = new ManagementBaseObject();
    }

    public class ManagementBaseObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementEventWatcher
    {
        private FileSystemWatcher fileWatcher;

        public ManagementEventWatcher(WqlEventQuery query)
        {
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            string dir = Environment.GetEnvironmentVariable("VOLUME_WATCH_DIR") ?? "/media";
            if (!Directory.Exists(dir))
            {
                return;
            }
            fileWatcher = new FileSystemWatcher(Path.GetFullPath(dir)) { NotifyFilter = NotifyFilters.DirectoryName };
            fileWatcher.Created += (s, e) => Task.Run(() => Raise(e.FullPath));
            fileWatcher.Renamed += (s, e) => Task.Run(() => Raise(e.FullPath));
            fileWatcher.EnableRaisingEvents = true;
        }

        private void Raise(string path)
        {
            // Waits (at most 10 s) until the folder's file count and size have not changed for a second.
            (int, long) last = (-1, -1);
            for (int i = 0; i < 50; i++)
            {
                Thread.Sleep(200);
                var files = new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories);
                (int, long) now = (files.Length, files.Sum(f => f.Length));
                if (now != last)
                {
                    last = now;
                    i = Math.Min(i, 45);
                }
                else if (i >= 5)
                {
                    break;
                }
            }
            var args = new EventArrivedEventArgs();
            args.NewEvent.Properties["DriveName"] = new PropertyData { Value = path };
            EventArrived?.Invoke(this, args);
        }
    }
}
