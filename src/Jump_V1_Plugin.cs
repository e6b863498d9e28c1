/*
 * Hosts a plugin that overlays a jump control on a supplied grid and listens to a body-tracking
 * device for frames. Each incoming body frame is, while the matching flag is on, queued for later
 * reading and hit-tested against on-screen touch targets using the first tracked body's selected
 * joints. The UI side drives a touch session with StartTouch, then repeated PrepareTouchTargets
 * calls that expire, keep or score targets and top the set back up, and finally
 * StopAndReadTouchData. Capture follows StartCapture, then StopAndReadCaptureData. Volatile flags
 * and concurrent collections are shared between the frame callback and these callers.
 */
using CYTELOR.Basic;
using CYTELOR.Entity;
using CYTELOR.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace CYTELOR.Plugins.Jump
{
    public class Jump_V1_Plugin : IPlugin, IBodyDeviceObserver
    {
        #region IPlugin
        public string Name
        {
            get
            {
                return "跳高, 跳远, 反应时, 小游戏";
            }
        }
        public string Version
        {
            get
            {
                // Reports the version of the assembly this code is compiled into.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        public Grid MainGrid
        {
            get
            {
                return _grid;
            }
        }
        /// <summary>
        /// Only unregisters from frame notifications; the touching and capturing flags and
        /// collected data are left as they are.
        /// </summary>
        public void StopTask()
        {
            if(_bodyDeviceSubject != null)
            {
                _bodyDeviceSubject.RemoveOneObserver(this);
            }
        }
        public void StartExecuteTask(object taskParam)
        {
            // Any other shape of parameter, including an array whose length is not 5, leaves the
            // plugin without a grid and unregistered. The expected order is grid, logger,
            // settings, base window and workspace runtime.
            if (taskParam is object[] taskParams && taskParams.Length == 5)
            {
                _grid = (Grid)taskParams[0];
                _logger = (ILogger)taskParams[1];
                _appSetting = (NTAppSetting)taskParams[2];
                _baseWindow = (IBaseWindow)taskParams[3];
                _bodyDeviceSubject = (IBodyDeviceSubject)taskParams[3];
                _workspaceRuntime = (IWorkspaceRuntime)taskParams[4];

                 // The overlay is added before registering, so the control exists by the time
                 // frames start arriving.
                 AddJumpGraph(_grid);

                if (_bodyDeviceSubject != null)
                {
                    _bodyDeviceSubject.RegistOneObserver(this);
                }
            }
        }
        public void OnLogin(IDetectionUser detectionUser)
        {
        }
        public void OnLogout(IDetectionUser detectionUser)
        {
        }
        public void OnChangeActionGroup(NTActionGroup actionGroup)
        {
        }
        public void OnUpdateActionGroup(NTActionGroupCollection actionGroups)
        {
        }
        public void OnLostDetectionUser()
        {
        }
        public void OnTracedDetectionUser()
        {
        }

        public void OnDetectionStop(IDetectionInfo detectionInfo)
        {
        }
        public void OnDetectionStart(IDetectionInfo detectionInfo)
        {
        }
        public void OnDetectionFinish(IDetectionInfo detectionInfo)
        {
        }
        public void OnUploadDetection(IDetectionInfo detectionInfo, object eventArgs)
        {
        }

        public void OnUploadDetectionFailed(IDetectionInfo detectionInfo, object eventArgs)
        {
        }
        public void OnOpenedDetectionReport(IDetectionInfo detectionInfo, object eventArgs)
        {
        }
        public void OnClosedDetectionReport(IDetectionInfo detectionInfo, object eventArgs)
        {
        }

        public void OnDetectionActionStart(IDetectionAction detectionAction)
        {
        }
        public void OnDetectionActionFinish(IDetectionAction detectionAction)
        {
        }

        public void OnReceivedGestureSignal(IGestureSignal gestureSignal)
        {
        }
        public void OnReceivedFaceFrameDescription(IFaceFrameDescription faceFrameDescription)
        {
        }
        public void OnPrepareUploadDetectionResult(IDetectionInfo detectionInfo, string zipFileFullPath, Dictionary<string, string> extraParameters)
        {
        }
        #endregion

        #region 跳高, 跳远
        private Grid _grid;
        private JumpOperationControl _jumpOperationControl;
        public void StopTouch()
        {
            _inTouching = false;
        }
        /// <summary>
        /// Width and height bound where new targets are placed, and the offsets are added only when
        /// hit-testing. aliveCount is how many untouched targets are kept on screen, and aliveTimes
        /// is how many prepare calls a new target lasts.
        /// </summary>
        public void StartTouch(double w, double h, double xoffset, double yoffset, double radius, int aliveCount, int aliveTimes, List<string> jointNames)
        {
            _targetRange_X = w;
            _targetRange_Y = h;
            _offset_X = xoffset;
            _offset_Y = yoffset;
            _radius = radius;
            _aliveCount = aliveCount;
            _aliveTimes = aliveTimes;
            _jointNames = jointNames;
            // Fresh bags drop every target and score from any earlier session.
            _scoreTargets = new ConcurrentBag<TouchTarget>();
            _touchTargets = new ConcurrentBag<TouchTarget>();
            // Set after all settings so the frame handler starts hit-testing only once the range,
            // offsets and joint names are in place.
            _inTouching = true;
        }

        /// <summary>
        /// Returns null before any StartTouch; otherwise returns the live untouched targets
        /// followed by the touched ones still waiting to be drawn.
        /// </summary>
        public void PrepareTouchTargets(out List<TouchTarget> touchTargets)
        {
            touchTargets = null;

            if (_touchTargets != null)
            {
                #region Prepare
                var aliveTargets = new List<TouchTarget>();
                var touchedTargets = new List<TouchTarget>();

                TouchTarget target = null;

                // Drains the whole bag so each target is sorted exactly once per call.
                while (_touchTargets.TryTake(out target))
                {
                    // A target already drawn as touched leaves the active set for good and counts
                    // toward the score.
                    if (target.IsTouchedDrawed)
                    {
                        _scoreTargets.Add(target);
                    }
                    else if (target.IsTouched)
                    {
                        touchedTargets.Add(target);
                    }
                    else
                    {
                        // Untouched targets lose one life per call. With aliveTimes 3, a target
                        // created in one call shows in that call and the next two, then reaches 0
                        // on the third call after it and is dropped.
                        target.Alive--;

                        if (target.Alive > 0)
                        {
                            aliveTargets.Add(target);
                        }
                    }
                }

                // Only untouched live targets count toward the quota, so touched targets still
                // waiting to be drawn do not hold back replacements.
                var count = _aliveCount - aliveTargets.Count;

                if(count > 0)
                {
                    var newGuid = Guid.NewGuid();
                    // Seeded from a fresh Guid instead of the parameterless constructor, so calls
                    // close together in time still get different sequences.
                    var rd = new Random(BitConverter.ToInt32(newGuid.ToByteArray(), 0));

                    for (int i = 0; i < count; i++)
                    {
                        var alive = _aliveTimes;
                        var radius = _radius;

                        var x = rd.NextDouble() * _targetRange_X;
                        var y = rd.NextDouble() * _targetRange_Y;

                        // Clamps the centre so the whole target lies inside the range. For
                        // example, with width 640 and radius 50, a draw of 633.6 becomes 590.
                        x = Math.Max(x, radius);
                        x = Math.Min(x, _targetRange_X - radius);

                        y = Math.Max(y, radius);
                        y = Math.Min(y, _targetRange_Y - radius);

                        aliveTargets.Add(new TouchTarget(alive, x, y, radius) { StartTicks = DateTime.Now.Ticks });
                    }
                }

                // Everything except expired and scored targets goes back into the bag, so the
                // frame handler keeps testing them.
                foreach(var every in aliveTargets)
                {
                    _touchTargets.Add(every);
                }

                foreach(var every in touchedTargets)
                {
                    _touchTargets.Add(every);
                }

                touchTargets = new List<TouchTarget>();
                touchTargets.AddRange(aliveTargets);
                touchTargets.AddRange(touchedTargets);

                #endregion
            }
        }

        /// <summary>
        /// Copies the score bag without clearing it or changing the touching flag. Repeated calls
        /// return the same targets plus any scored since, and the result is null if StartTouch was
        /// never called.
        /// </summary>
        public void StopAndReadTouchData(out List<TouchTarget> scoreTargets)
        {
            scoreTargets = null;
            if (_scoreTargets != null)
            {
                scoreTargets = _scoreTargets.ToList();
            }
        }
        #endregion

        #region Body Data
        public void StopCapture()
        {
            _inCapturing = false;
        }
        /// <summary>
        /// A new queue discards frames left from an earlier capture that was never read.
        /// </summary>
        public void StartCapture()
        {
            _receivedFrames = new ConcurrentQueue<IBodyFrameDescription>();
            _inCapturing = true;
        }

        public void ReadCapturedData(out List<IBodyFrameDescription> bodyFrameDescriptions)
        {
            bodyFrameDescriptions = null;

            if (_receivedFrames != null)
            {
                bodyFrameDescriptions = new List<IBodyFrameDescription>();
                IBodyFrameDescription frame = null;

                // Empties the queue; frames added after this drain and before the field is cleared
                // are lost with it.
                while (_receivedFrames.TryDequeue(out frame))
                {
                    if (frame != null)
                    {
                        bodyFrameDescriptions.Add(frame);
                    }
                }
                // After a read, further frames are not queued even if capture is still on, and
                // another read returns null until StartCapture runs.
                _receivedFrames = null;
            }
        }
        public void StopAndReadCaptureData(out List<IBodyFrameDescription> bodyFrameDescriptions)
        {
            StopCapture();
            ReadCapturedData(out bodyFrameDescriptions);
        }

        #endregion

        private volatile bool _inTouching;
        private volatile bool _inCapturing;
        private double _offset_X;
        private double _offset_Y;
        private double _targetRange_X;
        private double _targetRange_Y;
        private List<string> _jointNames;
        private ConcurrentBag<TouchTarget> _scoreTargets;
        private ConcurrentBag<TouchTarget> _touchTargets;
        private ConcurrentQueue<IBodyFrameDescription> _receivedFrames;

        public void OnNotifiedWhenReceivedBodyFrame(IBodyDevice bodyDevice, IBodyFrameDescription bodyFrameDescription)
        {
            if (bodyFrameDescription != null)
            {
                if (_inCapturing)
                {
                    // Local copy so that ReadCapturedData clearing the field between the check and
                    // the enqueue cannot cause a null dereference.
                    var receivedFrames = _receivedFrames;
                    if (receivedFrames != null)
                    {
                        receivedFrames.Enqueue(bodyFrameDescription);
                    }
                }

                if (_inTouching)
                {
                    if (_touchTargets != null)
                    {
                        var ticks = DateTime.Now.Ticks;

                        if (bodyFrameDescription != null && bodyFrameDescription.BodyJointPostionsList != null)
                        {
                            // Only the first tracked body is tested; for an empty collection the
                            // default entry's value is null and the test is skipped.
                            FrameJointPositions frameJointPositions = bodyFrameDescription.BodyJointPostionsList.FirstOrDefault().Value;

                            if (frameJointPositions != null)
                            {
                                var points = new List<Point>();

                                foreach (var originJoint in frameJointPositions.Keys)
                                {
                                    CameraCoordinate cameraCoordinate = frameJointPositions[originJoint];

                                    // Joint positions are mapped into colour-image coordinates,
                                    // the same space as the targets plus offset.
                                    var colorCoordinate = bodyDevice.MapCameraPointToColorSpace(cameraCoordinate);
                                    // Only joints named in StartTouch's list can hit a target.
                                    if (_jointNames.Contains(originJoint.Name))
                                    {
                                        points.Add(new Point(colorCoordinate.X, colorCoordinate.Y));
                                    }
                                }

                                if (points != null)
                                {
                                    // Enumerates the bag while PrepareTouchTargets may be draining
                                    // and refilling it, so a target out of the bag at that moment
                                    // is not tested on this frame.
                                    foreach (var target in _touchTargets)
                                    {
                                        if (!target.IsTouched)
                                        {
                                            #region Check Collide
                                            // Targets are stored relative to the target range; the
                                            // offset moves them to where they sit in the colour
                                            // image.
                                            var targetX = target.X + _offset_X;
                                            var targetY = target.Y + _offset_Y;

                                            foreach (var p in points)
                                            {
                                                // The test is a square of side twice the radius
                                                // around the centre, not a circle, and the edges
                                                // count as hits.
                                                var hit_X = p.X >= (targetX - target.Radius) && p.X <= (targetX + target.Radius);
                                                var hit_Y = p.Y >= (targetY - target.Radius) && p.Y <= (targetY + target.Radius);

                                                if (hit_X && hit_Y)
                                                {
                                                    // Records the frame's time as the touch time;
                                                    // StartTicks minus EndTicks is not computed here.
                                                    target.EndTicks = ticks;
                                                    target.IsTouched = true;
                                                    // One joint inside is enough, and a touched target
                                                    // is never tested again.
                                                    break;
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        public void OnNotifiedWhenReceivedColorFrame(IBodyDevice bodyDevice, IColorFrameDescription colorFrameDescription)
        {
        }

        /// <summary>
        /// Defaults used if PrepareTouchTargets runs before StartTouch overrides them.
        /// </summary>
        private int _aliveCount = 1;
        private int _aliveTimes = 3;
        private double _radius = 50;

        private CYTELOR.Interface.ILogger _logger;
        private IBaseWindow _baseWindow;
        private NTAppSetting _appSetting;
        private IWorkspaceRuntime _workspaceRuntime;
        private IBodyDeviceSubject _bodyDeviceSubject;

        private void AddJumpGraph(Grid grid)
        {
            // Adds the control only once, even if StartExecuteTask runs again.
            if (grid != null && _jumpOperationControl == null)
            {
                _jumpOperationControl = new JumpOperationControl(this);
                _jumpOperationControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                _jumpOperationControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                grid.Children.Add(_jumpOperationControl);
                Grid.SetRow(_jumpOperationControl, 0);
                Grid.SetColumn(_jumpOperationControl, 0);
                // Spanning every row and column lets the control overlay the whole grid, pinned to
                // its top-right corner.
                Grid.SetRowSpan(_jumpOperationControl, grid.RowDefinitions.Count);
                Grid.SetColumnSpan(_jumpOperationControl, grid.ColumnDefinitions.Count);
            }
        }
    }
    /// <summary>
    /// X and Y are the unoffset centre within the target range. StartTicks is set when
    /// PrepareTouchTargets creates the target, and EndTicks when the frame handler first sees a
    /// joint inside it.
    /// </summary>
    public class TouchTarget
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
        public long EndTicks { get; set; }
        public long StartTicks { get; set; }

        /// <summary>
        /// Volatile because the frame handler sets IsTouched while PrepareTouchTargets reads these
        /// flags and decrements Alive. IsTouchedDrawed is not set in this class; once it is true,
        /// the next prepare moves the target to the score bag.
        /// </summary>
        public volatile int Alive;
        public volatile bool IsTouched;
        public volatile bool IsTouchedDrawed;

        public TouchTarget(int alive, double x, double y, double radius)
        {
            this.Alive = alive;
            X = x;
            Y = y;
            Radius = radius;
        }
    }
}
