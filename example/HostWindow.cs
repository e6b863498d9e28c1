// The shortest host for the plug-in: a window that does the host program's part, with body
// frames from the mouse in place of a depth camera.
using CYTELOR.Device;
using CYTELOR.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CYTELOR.Plugins.Jump.Example
{
    public class HostWindow : Window, IBaseWindow, IBodyDeviceSubject
    {
        private readonly List<IBodyDeviceObserver> _observers = new List<IBodyDeviceObserver>();
        private readonly MouseBodyDevice _bodyDevice = new MouseBodyDevice();
        private IPlugin _plugin;

        [STAThread]
        public static void Main()
        {
            new Application().Run(new HostWindow());
        }

        public HostWindow()
        {
            Title = "Jump plug-in";
            Width = 960;
            Height = 560;

            // The camera picture stays blank; the sizes give FindName's elements room.
            var imgSkeleton = new Image() { Width = 640, Height = 480 };
            var canvasImage = new Canvas() { Width = 640, Height = 480, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            canvasImage.Children.Add(imgSkeleton);

            // The plug-in spans all rows and columns of the grid, so it needs one of each.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(canvasImage);
            NameScope.SetNameScope(grid, new NameScope());
            grid.RegisterName("canvasImage", canvasImage);
            grid.RegisterName("imgSkeleton", imgSkeleton);
            Content = grid;

            Loaded += (sender, e) =>
            {
                _plugin = new Jump_V1_Plugin();
                _plugin.StartExecuteTask(new object[] { grid, null, null, this, null });
            };
            Closed += (sender, e) => _plugin.StopTask();

            // Listened on the window, since the plug-in's control lies over the image during the touch games.
            MouseMove += (sender, e) =>
            {
                var frame = _bodyDevice.FrameAt(e.GetPosition(imgSkeleton));
                foreach (var observer in _observers.ToList())
                {
                    observer.OnNotifiedWhenReceivedBodyFrame(_bodyDevice, frame);
                }
            };
            MouseWheel += (sender, e) => _bodyDevice.StepDepth(e.Delta);
        }

        public void RegistOneObserver(IBodyDeviceObserver observer)
        {
            _observers.Add(observer);
        }

        public void RemoveOneObserver(IBodyDeviceObserver observer)
        {
            _observers.Remove(observer);
        }
    }
}
