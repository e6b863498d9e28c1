/*
 * Runs four timed tests (jump height, jump length, reaction time and a touch-count drill) and
 * shows each result in a score panel on this WPF control. A click first hides any earlier score,
 * disables the four test buttons and starts either a joint capture or a touch session through the
 * plugin. A one-shot System.Threading.Timer ends the capture or session after its duration on a
 * thread-pool thread, re-enables the buttons and hands the data to a per-test handler. Joint data
 * are grouped by joint name and passed to JumpAlgo. During a touch session a second timer redraws
 * the targets into a WriteableBitmap overlay once per second. All UI changes from timer threads go
 * through Dispatcher.Invoke, and UserControl_Loaded must have run first, because it finds the
 * grid, canvas and skeleton image that the overlay and score panel are sized from.
 */
using CYTELOR.Basic;
using CYTELOR.Detection.Jump.Algo;
using CYTELOR.Detection.Jump.Algo.Models;
using CYTELOR.Entity;
using CYTELOR.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CYTELOR.Plugins.Jump
{
    /// <summary>
    /// JumpOperationControl.xaml 的交互逻辑
    /// </summary>
    public partial class JumpOperationControl : UserControl
    {
        #region field

        /// <summary>
        /// Repeats every second once StartDrawTouchTarget arms it, redrawing the touch overlay;
        /// StopDrawTouchTarget disposes it.
        /// </summary>
        private Timer _drawingTimer = null;
        /// <summary>
        /// One-shot timer that ends the current capture or touch session after its duration; its
        /// own callback clears the field, and nothing else disposes it.
        /// </summary>
        private Timer _durationTimer = null;
        /// <summary>
        /// One-shot auto-hide timer armed by DisplayScore and cancelled by HideScore.
        /// </summary>
        private Timer _displayScoreTimer = null;

        private Jump_V1_Plugin _jump_V1_Plugin = null;

        /// <summary>
        /// The five info text blocks that DisplayScore fills in order; null until
        /// UserControl_Loaded, which is why the hide and display code checks it.
        /// </summary>
        private List<TextBlock> _tbk_score_infos = null;

        /// <summary>
        /// A zero-filled buffer of stride × height bytes; copied over the whole bitmap before each
        /// frame, it resets every Bgra32 pixel to fully transparent. It must match the current
        /// bitmap's size, so DisplayTouch rebuilds it with each new bitmap.
        /// </summary>
        private byte[] _eraseTouchBitmapPixels = null;
        /// <summary>
        /// Overlay bitmap created by DisplayTouch and drawn into by the drawing timer; it must
        /// exist before StartDrawTouchTarget, whose first tick fires at once.
        /// </summary>
        private WriteableBitmap _touchWriteableBitmap = null;
        #endregion

        #region property

        /// <summary>
        /// The plugin's MainGrid, taken in UserControl_Loaded; the control expands to its actual
        /// size when showing the overlay or the score.
        /// </summary>
        private Grid _grid = null;
        /// <summary>
        /// Image found by name in _grid; its offset inside _canvasImage is handed to the plugin
        /// when a touch session starts.
        /// </summary>
        private Image _imgSkeleton = null;
        /// <summary>
        /// Canvas found by name in _grid; the overlay image is sized to it and placed over it.
        /// Stays null if the name is absent or is not a Canvas.
        /// </summary>
        private Canvas _canvasImage = null;

        #endregion

        #region constructor

        /// <summary>
        /// The plugin supplies capture, touch sessions and the main grid; with a null plugin both
        /// collect methods return at once without calling collectBegin.
        /// </summary>
        public JumpOperationControl(Jump_V1_Plugin jump_V1_Plugin)
        {
            InitializeComponent();
            _jump_V1_Plugin = jump_V1_Plugin;
        }

        #endregion

        #region function

        /// <summary>
        /// Shrinks the control back to a fixed 140 by 210 and hides the touch canvas; callable from
        /// timer threads because the work is marshalled with Dispatcher.Invoke.
        /// </summary>
        private void HideTouch()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.Width = 140;
                this.Height = 210;
                canvasTouch.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Expands the control to the grid's size and lays the overlay exactly over _canvasImage,
        /// so _grid and _canvasImage must already be set by UserControl_Loaded. Called from the UI
        /// thread, Dispatcher.Invoke runs synchronously, so the new bitmap exists when this
        /// returns.
        /// </summary>
        private void DisplayTouch()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.Width = _grid.ActualWidth;
                this.Height = _grid.ActualHeight;

                canvasTouch.Visibility = Visibility.Visible;

                imgTarget.Width = _canvasImage.ActualWidth;
                imgTarget.Height = _canvasImage.ActualHeight;

                var point = new Point(0, 0);
                // The canvas origin is measured in grid coordinates while imgTarget sits inside
                // grdContainer, so the container's margin is subtracted; e.g. a canvas at (120,
                // 40) with margins left 20 and top 10 places the image at left 100, top 30.
                var canvasImagePosition = _canvasImage.TranslatePoint(point, _grid);
                Canvas.SetTop(imgTarget, canvasImagePosition.Y - grdContainer.Margin.Top);
                Canvas.SetLeft(imgTarget, canvasImagePosition.X - grdContainer.Margin.Left);

                // The casts truncate fractional sizes, e.g. 640.7 becomes 640 pixels; at 96 DPI
                // the bitmap's Width and Height in device-independent units equal its pixel size,
                // which CollectHandTouchAndCalculate reads.
                _touchWriteableBitmap = new WriteableBitmap((int)imgTarget.Width, (int)imgTarget.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
                imgTarget.Source = _touchWriteableBitmap;

                var bitmapHeight = _touchWriteableBitmap.PixelHeight;
                var backBufferStride = _touchWriteableBitmap.BackBufferStride;
                _eraseTouchBitmapPixels = new byte[backBufferStride * bitmapHeight];
            });
        }

        private void StopDrawTouchTarget()
        {
            // Copies the field to a local so the null check and Dispose act on the same instance
            // even if another thread clears the field between them; a repeated call finds null and
            // only clears the field.
            var drawingTimer = _drawingTimer;
            if (drawingTimer != null) { drawingTimer.Dispose(); }
            _drawingTimer = null;
        }

        private void StartDrawTouchTarget()
        {
            // Fires immediately and then every 1000 ms on a thread-pool thread; each tick asks the
            // plugin for the current targets and then redraws the whole overlay on the UI thread.
            _drawingTimer = new Timer(new TimerCallback((object state) =>
            {
                List<TouchTarget> touchTargets = null;
                // Fetched before Dispatcher.Invoke so the plugin call does not occupy the UI
                // thread.
                _jump_V1_Plugin.PrepareTouchTargets(out touchTargets);

                this.Dispatcher.Invoke(() =>
                {
                    // Lock gives exclusive access to the back buffer while it is written directly;
                    // the finally block makes sure Unlock runs even if drawing throws.
                    _touchWriteableBitmap.Lock();
                    try
                    {
                        int bitmapWidth = _touchWriteableBitmap.PixelWidth;
                        int bitmapHeight = _touchWriteableBitmap.PixelHeight;
                        int backBufferStride = _touchWriteableBitmap.BackBufferStride;

                        // Builds the erase buffer on demand if it is missing, sized from this
                        // bitmap's stride and height.
                        if (_eraseTouchBitmapPixels == null)
                        {
                            _eraseTouchBitmapPixels = new byte[backBufferStride * bitmapHeight];
                        }

                        Int32Rect fullBitmapRect = new Int32Rect(0, 0, bitmapWidth, bitmapHeight);
                        // Wipes the previous frame so circles for targets that are gone no longer
                        // show.
                        _touchWriteableBitmap.WritePixels(fullBitmapRect, _eraseTouchBitmapPixels, backBufferStride, 0);

                        if (touchTargets != null && touchTargets.Count >= 0)
                        {
                            //绘制
                            var backBuffer = _touchWriteableBitmap.BackBuffer;
                            // Wraps the WPF back buffer in a GDI+ bitmap that uses the same
                            // memory, so GDI+ drawing lands directly in the overlay's pixels;
                            // Format32bppArgb has the same in-memory byte order as Bgra32.
                            var bitmap = new System.Drawing.Bitmap(bitmapWidth, bitmapHeight, backBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, backBuffer);
                            var gd = System.Drawing.Graphics.FromImage(bitmap);

                            System.Drawing.SolidBrush redBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                            System.Drawing.Font fontCountDown = new System.Drawing.Font("Microsoft YaHei UI", 30, System.Drawing.FontStyle.Bold);
                            System.Drawing.Brush textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);

                            foreach (var item in touchTargets)
                            {
                                // Each target is a circle centred on (X, Y), and GDI+ wants its
                                // bounding box; e.g. X 200, Y 150 and radius 50 give left 150, top
                                // 100 and size 100.
                                var r = (float)item.Radius;
                                var d = r * 2;
                                var l = (float)item.X - r;
                                var t = (float)item.Y - r;

                                // Touched targets are drawn filled and marked IsTouchedDrawed;
                                // untouched ones get a 5-pixel outline with their Alive value
                                // written inside.
                                if (item.IsTouched)
                                {
                                    item.IsTouchedDrawed = true;
                                    gd.FillEllipse(redBrush, l, t, d, d);
                                }
                                else
                                {
                                    using (var pen = new System.Drawing.Pen(redBrush, 5)) { gd.DrawEllipse(pen, l, t, d, d); }

                                    var str_num = item.Alive.ToString();
                                    // With radius 50 the text starts 31.25 right and 25 down from
                                    // the box corner, near the circle's centre.
                                    gd.DrawString(str_num, fontCountDown, textBrush, l + r / 1.6f, t + r / 2f);
                                }
                            }

                            // A new brush, font and GDI+ pair is made on every tick, so each set
                            // is freed here before the next tick.
                            gd.Dispose();
                            bitmap.Dispose();
                            redBrush.Dispose();
                            fontCountDown.Dispose();
                            textBrush.Dispose();
                        }
                    }
                    finally
                    {
                        _touchWriteableBitmap.Unlock();
                    }
                });
            }), null, 0, 1000);
        }

        /// <summary>
        /// Cancels any pending auto-hide, shrinks the control to 140 by 210, hides the score panel
        /// and blanks every info line; each test click calls it first.
        /// </summary>
        private void HideScore()
        {
            // A hide still pending from an earlier score must not hide a later test's screen.
            var displayScoreTimer = _displayScoreTimer;
            if (displayScoreTimer != null) { displayScoreTimer.Dispose(); }
            _displayScoreTimer = null;

            this.Dispatcher.Invoke(() =>
            {
                this.Width = 140;
                this.Height = 210;
                grdScore.Visibility = Visibility.Hidden;
                if (_tbk_score_infos != null)
                {
                    foreach (var item in _tbk_score_infos)
                    {
                        item.Text = string.Empty;
                        item.Visibility = Visibility.Hidden;
                    }
                }
            });
        }

        /// <summary>
        /// Called from timer threads, so all UI work is marshalled. The auto-hide timer is replaced
        /// without disposing an older one, which relies on HideScore having cleared it at the start
        /// of each test.
        /// </summary>
        private void DisplayScore(string scoreType, string score, List<string> scoreInfos)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.Width = _grid.ActualWidth;
                this.Height = _grid.ActualHeight;
                grdScore.Visibility = Visibility.Visible;

                // Every info line is reset first so lines left from an earlier, longer result
                // disappear; the new lines then fill the blocks from index 0. The callers pass at
                // most five lines, which is the number of blocks.
                if (_tbk_score_infos != null)
                {
                    foreach (var item in _tbk_score_infos)
                    {
                        item.Text = string.Empty;
                        item.Visibility = Visibility.Hidden;
                    }
                    if (scoreInfos != null)
                    {
                        for (int i = 0; i < scoreInfos.Count; i++)
                        {
                            _tbk_score_infos[i].Text = scoreInfos[i];
                            _tbk_score_infos[i].Visibility = Visibility.Visible;
                        }
                    }
                }

                // A null scoreType is how the jump handlers signal that nothing was detected; the
                // fallback label is shown and the score text, which would hold the NaN
                // placeholder, is left empty.
                if (string.IsNullOrEmpty(scoreType))
                {
                    tbkScoreType.Text = "未捕捉到动作";
                    tbkScore.Text = string.Empty;
                }
                else
                {
                    tbkScoreType.Text = scoreType;
                    tbkScore.Text = score;
                }

                // Hides the score 15 000 ms later, once.
                _displayScoreTimer = new Timer(new TimerCallback((object state) =>
                {
                    // Clears the field before calling HideScore, so that call finds no timer to
                    // dispose and leaves alone the timer that is running this callback.
                    _displayScoreTimer = null;
                    HideScore();
                }), null, 15 * 1000, Timeout.Infinite);
            });
        }

        private void btnJumpHigh_Click(object sender, RoutedEventArgs e)
        {
            // Hides the previous score, then records both feet for 10 seconds; the begin and
            // finish callbacks disable and re-enable all four test buttons so only one test runs
            // at a time.
            HideScore();

            //采集双脚和地面的距离
            string footLeft = "FootLeft";
            string footRight = "FootRight";
            List<string> jointNames = new List<string>() { footLeft, footRight };
            CollectJointDataAndCalculate(jointNames, 10, () =>
            {
                //disable buttons
                this.Dispatcher.Invoke(() =>
                {
                    btnJumpHigh.IsEnabled = false;
                    btnJumpLong.IsEnabled = false;
                    btnTestTime.IsEnabled = false;
                    btnTestSpeed.IsEnabled = false;
                });
            }, () =>
            {
                //enable buttons
                this.Dispatcher.Invoke(() =>
                {
                    btnJumpHigh.IsEnabled = true;
                    btnJumpLong.IsEnabled = true;
                    btnTestTime.IsEnabled = true;
                    btnTestSpeed.IsEnabled = true;
                });
            }, (jointDatas) =>
            {
                // These defaults mean that nothing was detected. They change only if the analysis
                // returns at least one result.
                string scoreType = null;
                double score = double.NaN;
                List<string> scoreInfos = null;

                // CollectJointDataAndCalculate pre-seeds both foot keys before calling this
                // handler, so the lookups succeed, but either list may still be empty.
                if (jointDatas.Count > 0 && jointDatas.ContainsKey(footLeft) && jointDatas.ContainsKey(footRight))
                {
                    var jumpHighFootInfos = new List<JumpHighFootInfo>();

                    var leftFootDatas = jointDatas[footLeft];
                    var rightFootDatas = jointDatas[footRight];
                    var config = JumpAlgoConfig.DefaultJumpAlgoConfig;
                    var jumpAlgo = new JumpAlgo(config);
                    // The analysis uses the default configuration and fills the list passed by
                    // ref; its count is reported as the number of jumps.
                    jumpAlgo.AnalyseJumpHighData(leftFootDatas, rightFootDatas, ref jumpHighFootInfos);

                    if (jumpHighFootInfos != null && jumpHighFootInfos.Count > 0)
                    {
                        scoreInfos = new List<string>();

                        // jumps is lazy and is re-enumerated by each aggregate below; the list is
                        // non-empty here, so Max, Min and Average cannot throw. E.g. heights 0.30
                        // and 0.42 give count 2, max 0.42, min 0.30 and average 0.36.
                        var jumps = jumpHighFootInfos.Select(x => x.JumpHeight);
                        scoreInfos.Add(string.Format("共检测到跳跃次数: {0} 次", jumpHighFootInfos.Count));
                        scoreInfos.Add(string.Format("分别跳高: {0}", string.Join(", ", jumps.Select(x => x.ToString("F2") + "米"))));
                        scoreInfos.Add(string.Format("最高跳高: {0} 米", jumps.Max().ToString("F2")));
                        scoreInfos.Add(string.Format("最低跳高: {0} 米", jumps.Min().ToString("F2")));
                        scoreInfos.Add(string.Format("平均跳高: {0} 米", jumps.Average().ToString("F2")));

                        // The headline score is the best jump, e.g. "0.42 米".
                        score = jumps.Max();
                        scoreType = _highScoreType;
                    }
                }

                DisplayScore(scoreType, string.Format("{0} 米", score.ToString("F2")), scoreInfos);
            });
        }

        private void btnJumpLong_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the jump-height test, but the foot data go to AnalyseJumpLongData and
            // the headline is the largest JumpLength.
            HideScore();

            //采集双脚，计算差值
            string footLeft = "FootLeft";
            string footRight = "FootRight";
            List<string> jointNames = new List<string>() { footLeft, footRight };
            CollectJointDataAndCalculate(jointNames, 10, () =>
            {
            //disable buttons
            this.Dispatcher.Invoke(() =>
                {
                    btnJumpHigh.IsEnabled = false;
                    btnJumpLong.IsEnabled = false;
                    btnTestTime.IsEnabled = false;
                    btnTestSpeed.IsEnabled = false;
                });
            }, () =>
            {
            //enable buttons
            this.Dispatcher.Invoke(() =>
                {
                    btnJumpHigh.IsEnabled = true;
                    btnJumpLong.IsEnabled = true;
                    btnTestTime.IsEnabled = true;
                    btnTestSpeed.IsEnabled = true;
                });
            }, (jointDatas) =>
            {
                string scoreType = null;
                double score = double.NaN;
                List<string> scoreInfos = null;

                if (jointDatas.Count > 0 && jointDatas.ContainsKey(footLeft) && jointDatas.ContainsKey(footRight))
                {
                    var jumpLongZInfos = new List<JumpLongZInfo>();

                    var leftFootDatas = jointDatas[footLeft];
                    var rightFootDatas = jointDatas[footRight];
                    var config = JumpAlgoConfig.DefaultJumpAlgoConfig;
                    var jumpAlgo = new JumpAlgo(config);
                    jumpAlgo.AnalyseJumpLongData(leftFootDatas, rightFootDatas, ref jumpLongZInfos);

                    if (jumpLongZInfos != null && jumpLongZInfos.Count > 0)
                    {
                        scoreInfos = new List<string>();

                        // E.g. lengths 1.60 and 1.80 give count 2, max 1.80, min 1.60 and average
                        // 1.70, and the score shown is 1.80.
                        var jumps = jumpLongZInfos.Select(x => x.JumpLength);
                        scoreInfos.Add(string.Format("共检测到跳跃次数: {0} 次", jumpLongZInfos.Count));
                        scoreInfos.Add(string.Format("分别跳远: {0}", string.Join(", ", jumps.Select(x => x.ToString("F2") + "米"))));
                        scoreInfos.Add(string.Format("最高跳远: {0} 米", jumps.Max().ToString("F2")));
                        scoreInfos.Add(string.Format("最低跳远: {0} 米", jumps.Min().ToString("F2")));
                        scoreInfos.Add(string.Format("平均跳远: {0} 米", jumps.Average().ToString("F2")));

                        score = jumps.Max();
                        scoreType = _longScoreType;
                    }
                }

                DisplayScore(scoreType, string.Format("{0} 米", score.ToString("F2")), scoreInfos);
            });
        }

        /// <summary>
        /// Headers for the score panel; a null scoreType makes DisplayScore show its no-action text
        /// instead.
        /// </summary>
        private const string _highScoreType = "跳高成绩";
        private const string _longScoreType = "跳远成绩";
        private const string _timeScoreType = "反应速度";
        private const string _speedScoreType = "本次得分";

        //反应速度
        private void btnTestTime_Click(object sender, RoutedEventArgs e)
        {
            // Runs a 30-second touch session with radius 50, aliveCount 1 and aliveTimes 3 over
            // eight hand joints; the handler turns each returned target's time span into seconds.
            HideScore();

            //全部触摸后显示用时，最快 (多少秒) 最慢 (多少秒)

            string HandLeft = "HandLeft";      //手
            string WristLeft = "WristLeft";    //手腕
            string ThumbLeft = "ThumbLeft";    //拇指
            string HandTipLeft = "HandTipLeft"; //手指尖
            string HandRight = "HandRight";
            string WristRight = "WristRight";
            string ThumbRight = "ThumbRight";
            string HandTipRight = "HandTipRight";

            List<string> jointNames = new List<string>() { HandLeft, WristLeft, ThumbLeft, HandTipLeft, HandRight, WristRight, ThumbRight, HandTipRight };
            // Differs from the speed test's call only in aliveCount (1 here, 5 there); the
            // handlers differ in how they score.
            CollectHandTouchAndCalculate(50, 1, 3, jointNames, 30, () =>
            {
                //disable buttons
                this.Dispatcher.Invoke(() =>
                {
                    btnJumpHigh.IsEnabled = false;
                    btnJumpLong.IsEnabled = false;
                    btnTestTime.IsEnabled = false;
                    btnTestSpeed.IsEnabled = false;
                });
            }, () =>
            {
                //enable buttons
                this.Dispatcher.Invoke(() =>
                {
                    btnJumpHigh.IsEnabled = true;
                    btnJumpLong.IsEnabled = true;
                    btnTestTime.IsEnabled = true;
                    btnTestSpeed.IsEnabled = true;
                });
            }, (touchTargets) =>
            {
                // Drawing has already stopped in the session timer; these calls shrink the control
                // and hide the overlay before DisplayScore expands it again, and the second
                // StopDrawTouchTarget finds the field already null.
                HideTouch();
                StopDrawTouchTarget();

                var scoreType = _timeScoreType;
                List<string> scoreInfos = new List<string>();

                // A null or empty result is reported as "0" with a single info line.
                if (touchTargets == null || touchTargets.Count <= 0)
                {
                    scoreInfos.Add("未触摸到小球");

                    DisplayScore(scoreType, "0", scoreInfos);
                }
                else
                {
                    // Converts each tick span to seconds, with ticks of 100 ns: 15 000 000 ticks /
                    // 10000 = 1500 ms, / 1000 = 1.5 s.
                    var ds = touchTargets.Select(x => (x.EndTicks - x.StartTicks) / 10000d / 1000d);
                    var ds_max = ds.Max();
                    var ds_min = ds.Min();
                    var ds_avg = ds.Average();

                    scoreInfos.Add(string.Format("一共触摸到 {0} 个小球", ds.Count()));
                    scoreInfos.Add(string.Format("分别用时: {0}", string.Join(",", ds.Select(x => $"{x.ToString("F3")} 秒"))));
                    // Fastest is the smallest duration and slowest the largest; the headline is
                    // the average, e.g. 0.8 s and 1.2 s give "1.000 秒".
                    scoreInfos.Add(string.Format("最快速度: {0} 秒", ds_min.ToString("F3")));
                    scoreInfos.Add(string.Format("最慢速度: {0} 秒", ds_max.ToString("F3")));
                    scoreInfos.Add(string.Format("平均速度: {0} 秒", ds_avg.ToString("F3")));

                    DisplayScore(scoreType, string.Format("{0} 秒", ds_avg.ToString("F3")), scoreInfos);
                }
            });
        }

        //训练敏捷
        private void btnTestSpeed_Click(object sender, RoutedEventArgs e)
        {
            // Same 30-second touch session as the reaction test but with aliveCount 5; the score
            // is only the number of targets the plugin returns.
            HideScore();

            string HandLeft = "HandLeft";      //手
            string WristLeft = "WristLeft";    //手腕
            string ThumbLeft = "ThumbLeft";    //拇指
            string HandTipLeft = "HandTipLeft"; //手指尖
            string HandRight = "HandRight";
            string WristRight = "WristRight";
            string ThumbRight = "ThumbRight";
            string HandTipRight = "HandTipRight";

            List<string> jointNames = new List<string>() { HandLeft, WristLeft, ThumbLeft, HandTipLeft, HandRight, WristRight, ThumbRight, HandTipRight };
            CollectHandTouchAndCalculate(50, 5, 3, jointNames, 30, () =>
            {
                //disable buttons
                this.Dispatcher.Invoke(() =>
                {
                    btnJumpHigh.IsEnabled = false;
                    btnJumpLong.IsEnabled = false;
                    btnTestTime.IsEnabled = false;
                    btnTestSpeed.IsEnabled = false;
                });
            }, () =>
            {
                //enable buttons
                this.Dispatcher.Invoke(() =>
                {
                    btnJumpHigh.IsEnabled = true;
                    btnJumpLong.IsEnabled = true;
                    btnTestTime.IsEnabled = true;
                    btnTestSpeed.IsEnabled = true;
                });
            }, (touchTargets) =>
            {
                HideTouch();
                StopDrawTouchTarget();

                var scoreType = _speedScoreType;
                double score = 0;
                // Left null so every info line stays hidden and only the count is shown.
                List<string> scoreInfos = null;

                if (touchTargets != null)
                {
                    // A null list scores 0; e.g. seven returned targets show "7 分".
                    score = touchTargets.Count;
                }

                DisplayScore(scoreType, string.Format("{0} 分", score), scoreInfos);
            });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts in the compact hidden state, then looks up named elements in the plugin's
            // grid. If a name is missing or has another type, its field stays null, and the touch
            // tests need both to be found.
            HideTouch();
            HideScore();

            _grid = _jump_V1_Plugin.MainGrid;
            var imgSkeleton = _grid.FindName("imgSkeleton");
            var canvasImage = _grid.FindName("canvasImage");

            if (imgSkeleton != null && imgSkeleton is Image) { _imgSkeleton = imgSkeleton as Image; }
            if (canvasImage != null && canvasImage is Canvas) { _canvasImage = canvasImage as Canvas; }

            // This order decides which block shows which info-line index.
            _tbk_score_infos = new List<TextBlock>() { tbkInfo0, tbkInfo1, tbkInfo2, tbkInfo3, tbkInfo4 };
        }

        #endregion

        #region logical function

        /// <summary>
        /// Calls collectBegin, starts the plugin capture and arms a one-shot timer for duration
        /// seconds (10 becomes 10 000 ms). On expiry, on a thread-pool thread, it calls
        /// collectFinish, stops the capture and groups the frames by joint name for the handler.
        /// </summary>
        private void CollectJointDataAndCalculate(List<string> jointNames, int duration, CollectBegin collectBegin, CollectFinish collectFinish, JointDataHandler jointDataHandler)
        {
            if (_jump_V1_Plugin == null) { return; }

            if (collectBegin != null) { collectBegin(); }
            _jump_V1_Plugin.StartCapture();

            _durationTimer = new Timer(new TimerCallback((object state) =>
            {
                _durationTimer = null;
                // collectFinish runs before the data are read, so the buttons come back even when
                // no frames arrive.
                if (collectFinish != null) { collectFinish(); }

                List<IBodyFrameDescription> bodyFrameDescriptions = null;
                // If no frames come back, the handler is never called, so no score appears after
                // the earlier one was hidden.
                _jump_V1_Plugin.StopAndReadCaptureData(out bodyFrameDescriptions);

                //解析出数据
                if (bodyFrameDescriptions != null && bodyFrameDescriptions.Count > 0)
                {
                    Dictionary<string, List<JointRecordInfo>> jointDatas = new Dictionary<string, List<JointRecordInfo>>();

                    // Every requested joint gets a list up front, so the handler finds each key
                    // even with no samples; a repeated name is added once.
                    foreach (var item in jointNames)
                    {
                        if (!jointDatas.ContainsKey(item))
                        {
                            jointDatas.Add(item, new List<JointRecordInfo>());
                        }
                    }

                    for (int i = 0; i < bodyFrameDescriptions.Count; i++)
                    {
                        var bodyFrameDescription = bodyFrameDescriptions[i];
                        if (bodyFrameDescription != null && bodyFrameDescription.BodyJointPostionsList != null)
                        {
                            //获取一个体
                            FrameJointPositions frameJointPosItems = bodyFrameDescription.BodyJointPostionsList.FirstOrDefault().Value;
                            // Only the first body entry of each frame is used; an empty collection
                            // yields a default entry whose null Value is skipped here.
                            if (frameJointPosItems != null)
                            {
                                foreach (var j in frameJointPosItems.Keys)
                                {
                                    // Joints that were not requested are ignored; each kept sample
                                    // carries the frame's time and its X, Y and Z widened to
                                    // double, appended in frame order.
                                    if (jointNames.Contains(j.Name))
                                    {
                                        float x = frameJointPosItems[j].X;
                                        float y = frameJointPosItems[j].Y;
                                        float z = frameJointPosItems[j].Z;
                                        DateTime frameDateTime = bodyFrameDescription.FrameDateTime;

                                        var jointRecordInfo = new JointRecordInfo(frameDateTime, new double[] { x, y, z });
                                        jointDatas[j.Name].Add(jointRecordInfo);
                                    }
                                }
                            }
                        }
                    }

                    if (jointDataHandler != null)
                    {
                        jointDataHandler(jointDatas);
                    }
                }
            }), null, duration * 1000, Timeout.Infinite);
        }


        /// <summary>
        /// Sizes and shows the overlay, starts the once-per-second redraw, then starts the plugin's
        /// touch session at the overlay's size. After duration seconds the timer stops drawing,
        /// calls collectFinish, reads the targets and passes them, possibly null, to the handler.
        /// </summary>
        private void CollectHandTouchAndCalculate(double radius, int aliveCount, int aliveTimes, List<string> jointNames, int duration, CollectBegin collectBegin, CollectFinish collectFinish, TouchDataHandler touchDataHandler)
        {
            if (_jump_V1_Plugin == null) { return; }
            if (collectBegin != null) { collectBegin.Invoke(); }

            // DisplayTouch runs synchronously on the UI thread and must come first, because the
            // drawing timer's first tick fires at once and the Width and Height reads below both
            // need the new bitmap.
            DisplayTouch();
            StartDrawTouchTarget();

            double w = _touchWriteableBitmap.Width;
            double h = _touchWriteableBitmap.Height;
            //MapWidth and MapHeight are confirmed by the image width and height
            Point p0 = new Point(0, 0);
            // _imgSkeleton's origin in _canvasImage coordinates, negated for the plugin; e.g. an
            // image at (30, 12) inside the canvas gives offsets -30 and -12.
            Point p1 = _imgSkeleton.TranslatePoint(p0, _canvasImage);

            _jump_V1_Plugin.StartTouch(w, h, -p1.X, -p1.Y, radius, aliveCount, aliveTimes, jointNames);

            //开启定时停止
            _durationTimer = new Timer(new TimerCallback((object state) =>
            {
                // Drawing stops first so no tick redraws while the plugin ends the session.
                StopDrawTouchTarget();
                _durationTimer = null;
                if (collectFinish != null) { collectFinish(); }

                List<TouchTarget> touchTargets = null;
                _jump_V1_Plugin.StopAndReadTouchData(out touchTargets);

                if (touchDataHandler != null) { touchDataHandler(touchTargets); }
            }), null, duration * 1000, Timeout.Infinite);
        }

        #endregion

        #region define delegate

        /// <summary>
        /// Invoked synchronously before a capture or session starts; the tests use it to disable
        /// their buttons.
        /// </summary>
        public delegate void CollectBegin();
        /// <summary>
        /// Invoked on the timer thread when the duration elapses, before the data are read.
        /// </summary>
        public delegate void CollectFinish();

        /// <summary>
        /// Receives one list of timestamped positions per requested joint name, in frame order.
        /// </summary>
        public delegate void JointDataHandler(Dictionary<string, List<JointRecordInfo>> jointDatas);
        /// <summary>
        /// Receives the plugin's targets when the session ends; the list may be null.
        /// </summary>
        public delegate void TouchDataHandler(List<TouchTarget> scoreTargets);

        #endregion
    }
}
