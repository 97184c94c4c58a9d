/*
 * Drives a WPF test canvas that compares a vision aligner's result with a centroid-based
 * least-squares rotation fit. The constructor loads the subsystem's theta origin, aligner, align
 * recipe, calibrator and FOV count, adds the named shapes and then calls Reset. Reset loads up to
 * four reference points, sorts them by quadrant and copies them into the MeasureX/Y fields. Move
 * shifts those measure points by the user's AlignX/AlignY/AlignT about the theta origin, and Align
 * fits them back onto the reference points with both methods, reporting each delta and RMSE and
 * drawing each result as a closed path. Every drawn coordinate is a world coordinate plus the cx,
 * cy offset, and every shape is found again by name in CanvasMainModelShapes.
 */
using Aurora.Api;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using VisionAligner;
using VisionCalibrator;
using VisionCommon;

namespace VisionUI.ProcTest
{
    /// <summary>
    /// Each bindable value is a property that raises change notification through SetProperty; the
    /// shape names added in the constructor are the keys every method uses to find its shape again.
    /// </summary>
    class MaterialToleranceTestViewModel : NotifyPropertyChangedBase
    {
        private Logger _Logger = new Logger(nameof(MaterialToleranceTestViewModel));

        SubSysInfo _SubSysInfo;

        /// <summary>
        /// Every name lookup scans this collection, so each name is added once; with duplicates
        /// only the first match would ever be found.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<MaterialToleranceTestModel> canvasMainModelShapes;

        public System.Collections.ObjectModel.ObservableCollection<MaterialToleranceTestModel> CanvasMainModelShapes
        {
            get => canvasMainModelShapes;
            set => SetProperty(ref canvasMainModelShapes, value);
        }
        /// <summary>
        /// Returns null when no shape has the name or when the shape found is not a circle.
        /// </summary>
        public CircleModel CirclePoint(string name)
        {
            GetShape(name, out MaterialToleranceTestModel model);
            return model as CircleModel;
        }

        /// <summary>
        /// This field and the three like it below are overwritten by each getter call with the
        /// current lookup result, so they only hold the last lookup.
        /// </summary>
        private MaterialToleranceTestModel _refPos;
        public PathModel RefPos
        {
            get
            {
                GetShape("ref", out _refPos);
                return _refPos as PathModel;
            }
        }

        private MaterialToleranceTestModel _meaPos;
        public PathModel MeaPos
        {
            get
            {
                GetShape("mea", out _meaPos);
                return _meaPos as PathModel;
            }
        }

        private MaterialToleranceTestModel _norPos;
        public PathModel NorPos
        {
            get
            {
                GetShape("nor", out _norPos);
                return _norPos as PathModel;
            }
        }

        private MaterialToleranceTestModel _icpPos;
        public PathModel IcpPos
        {
            get
            {
                GetShape("icp", out _icpPos);
                return _icpPos as PathModel;
            }
        }

        private string _alignType;
        public string AlignType
        {
            get => _alignType;
            set => SetProperty(ref _alignType, value);
        }

        private double _centerX;
        public double CenterX
        {
            get => _centerX;
            set => SetProperty(ref _centerX, value);
        }

        private double _centerY;
        public double CenterY
        {
            get => _centerY;
            set => SetProperty(ref _centerY, value);
        }

        private string _infoText;
        public string InfoText
        {
            get => _infoText;
            set => SetProperty(ref _infoText, value);
        }

        private bool _isChecked_n;
        public bool IsChecked_N
        {
            get => _isChecked_n;
            set
            {
                SetProperty(ref _isChecked_n, value);
                // The visibility branch runs on every assignment, whatever SetProperty does with
                // an unchanged value, so Reset assigning true again still shows the path; the
                // default view refresh makes the canvas re-read the changed shape.
                if (value && NorPos != null)
                {
                    NorPos.ShapeVisible = Visibility.Visible;
                }
                else
                {
                    NorPos.ShapeVisible = Visibility.Hidden;
                }
                CollectionViewSource.GetDefaultView(CanvasMainModelShapes).Refresh();
            }
        }
        private bool _isChecked_i;
        public bool IsChecked_I
        {
            get => _isChecked_i;
            set
            {
                SetProperty(ref _isChecked_i, value);
                // Same show/hide and refresh as IsChecked_N, for the ICP path.
                if (value && IcpPos != null)
                {
                    IcpPos.ShapeVisible = Visibility.Visible;
                }
                else
                {
                    IcpPos.ShapeVisible = Visibility.Hidden;
                }
                CollectionViewSource.GetDefaultView(CanvasMainModelShapes).Refresh();
            }
        }

        private bool _isChecked_m;
        public bool IsChecked_M
        {
            get => _isChecked_m;
            set
            {
                SetProperty(ref _isChecked_m, value);
                // Same show/hide and refresh as IsChecked_N, for the measure path.
                if (value && MeaPos != null)
                {
                    MeaPos.ShapeVisible = Visibility.Visible;
                }
                else
                {
                    MeaPos.ShapeVisible = Visibility.Hidden;
                }
                CollectionViewSource.GetDefaultView(CanvasMainModelShapes).Refresh();
            }
        }

        /// <summary>
        /// MeasureX1 to MeasureY4 hold the current measure point of each sorted slot in world
        /// coordinates without the canvas offset; slot k takes part only when FOV_count is at least
        /// k.
        /// </summary>
        private double _x1;
        public double MeasureX1
        {
            get => _x1;
            set => SetProperty(ref _x1, value);
        }

        private double _y1;
        public double MeasureY1
        {
            get => _y1;
            set => SetProperty(ref _y1, value);
        }

        private double _x2;
        public double MeasureX2
        {
            get => _x2;
            set => SetProperty(ref _x2, value);
        }

        private double _y2;
        public double MeasureY2
        {
            get => _y2;
            set => SetProperty(ref _y2, value);
        }

        private double _x3;
        public double MeasureX3
        {
            get => _x3;
            set => SetProperty(ref _x3, value);
        }

        private double _y3;
        public double MeasureY3
        {
            get => _y3;
            set => SetProperty(ref _y3, value);
        }

        private double _x4;
        public double MeasureX4
        {
            get => _x4;
            set => SetProperty(ref _x4, value);
        }

        private double _y4;
        public double MeasureY4
        {
            get => _y4;
            set => SetProperty(ref _y4, value);
        }

        /// <summary>
        /// User-entered delta that Move applies about the theta origin; AlignT is in degrees, as
        /// ApplyAlignment converts it to radians.
        /// </summary>
        private double _ax;
        public double AlignX
        {
            get => _ax;
            set => SetProperty(ref _ax, value);
        }

        private double _ay;
        public double AlignY
        {
            get => _ay;
            set => SetProperty(ref _ay, value);
        }

        private double _at;
        public double AlignT
        {
            get => _at;
            set => SetProperty(ref _at, value);
        }

        private double _ox;
        public double ThetaOrigin_X
        {
            get => _ox;
            set => SetProperty(ref _ox, value);
        }


        private double _oy;
        public double ThetaOrigin_Y
        {
            get => _oy;
            set => SetProperty(ref _oy, value);
        }

        /// <summary>
        /// RMSE and RMSE_ICP are the root-mean-square distances between the reference points and
        /// the measure points after each method's delta; Reset sets both to 0.
        /// </summary>
        private double rmse;
        public double RMSE
        {
            get => rmse;
            set => SetProperty(ref rmse, value);
        }

        private double rmse_icp;
        public double RMSE_ICP
        {
            get => rmse_icp;
            set => SetProperty(ref rmse_icp, value);
        }

        /// <summary>
        /// The _A trio shows the aligner's delta as returned and the _I trio the converted ICP
        /// delta; Align draws both as a shift plus a rotation in degrees about the theta origin.
        /// </summary>
        private double _axa;
        public double AlignX_A
        {
            get => _axa;
            set => SetProperty(ref _axa, value);
        }

        private double _aya;
        public double AlignY_A
        {
            get => _aya;
            set => SetProperty(ref _aya, value);
        }

        private double _ata;
        public double AlignT_A
        {
            get => _ata;
            set => SetProperty(ref _ata, value);
        }

        private double _axi;
        public double AlignX_I
        {
            get => _axi;
            set => SetProperty(ref _axi, value);
        }

        private double _ayi;
        public double AlignY_I
        {
            get => _ayi;
            set => SetProperty(ref _ayi, value);
        }

        private double _ati;
        public double AlignT_I
        {
            get => _ati;
            set => SetProperty(ref _ati, value);
        }

        /// <summary>
        /// Reset sets these to "1*" for each FOV slot it loads and leaves "0" for the rest.
        /// </summary>
        private string _f1;
        public string Fov1
        {
            get => _f1;
            set => SetProperty(ref _f1, value);
        }

        private string _f2;
        public string Fov2
        {
            get => _f2;
            set => SetProperty(ref _f2, value);
        }

        private string _f3;
        public string Fov3
        {
            get => _f3;
            set => SetProperty(ref _f3, value);
        }

        private string _f4;
        public string Fov4
        {
            get => _f4;
            set => SetProperty(ref _f4, value);
        }

        /// <summary>
        /// _Calibrator comes from the first FOV info, or is null when the subsystem has none; Align
        /// passes its flip-Y value to the aligner.
        /// </summary>
        private VisionAligner.Aligner _Aligner;
        private Calibrator _Calibrator;

        public ICommand ApplyCommand { get; }
        public ICommand AlignCommand { get; }
        public ICommand ResetCommand { get; }
        public ICommand MoveCommand { get; }

        /// <summary>
        /// Reference points in quadrant order, set by Reset; index k matches MeasureX/Y slot k+1,
        /// into which the same point was copied.
        /// </summary>
        private List<StaticPoint> refPoints = new List<StaticPoint>();
        /// <summary>
        /// Rotation center for every ApplyAlignment call, also drawn as the origin circle.
        /// </summary>
        private StaticPoint thetaOrigin = null;
        private AlignDelta alignDelta = new AlignDelta();
        private AlignRecipe _AlignRecipe = null;
        /// <summary>
        /// Deltas as (X, Y, T in degrees) from the aligner and from the ICP fit; Align fills both
        /// and Reset zeroes them.
        /// </summary>
        private (double X, double Y, double T) _align_res;
        private (double X, double Y, double T) _align_res_icp;
        /// <summary>
        /// Number of FOVs for the subsystem; Reset, Move and Align build one point per FOV, and
        /// only 1 to 4 load reference points.
        /// </summary>
        private int FOV_count =0;

        /// <summary>
        /// Canvas offset added to every drawn coordinate, so world (0,0) is drawn at (400,300),
        /// where the center circle sits; for example, measure point (-20, 15) is drawn at (380,
        /// 315).
        /// </summary>
        private double cx = 400, cy = 300;

        /// <summary>
        /// Order matters: every shape must be in the collection and FOV_count loaded before Reset
        /// runs, since Reset finds shapes by name and loads that many reference points.
        /// </summary>
        public MaterialToleranceTestViewModel(SubSysInfo subSysInfo)
        {
            _SubSysInfo = subSysInfo;
            CanvasMainModelShapes = new System.Collections.ObjectModel.ObservableCollection<MaterialToleranceTestModel>();

            thetaOrigin = VisionRecipeManager.GetThetaOrigin(_SubSysInfo);
            _Aligner = AlignAgentManager.GetAlignAgent(new AlignInfo(subSysInfo, eAlignId.align_1, "Align1"));
            _AlignRecipe = VisionRecipeManager.GetAlignRecipe(new AlignInfo(subSysInfo, eAlignId.align_1, "Align1"));
            var fov_infos = VisionRecipeManager.GetFovInfos(_SubSysInfo);
            _Calibrator = fov_infos.Count > 0 ? CalibratorManager.GetCalibrator(fov_infos[0]) : null;

            ApplyCommand = new DelegateCommand(Apply);
            AlignCommand = new DelegateCommand(Align);
            ResetCommand = new DelegateCommand(Reset);
            MoveCommand = new DelegateCommand(Move);
            CanvasMainModelShapes.Add(new PathModel("ref", ""));
            CanvasMainModelShapes.Add(new PathModel("nor", ""));

            CanvasMainModelShapes.Add(new PathModel("icp", ""));

            CanvasMainModelShapes.Add(new PathModel("mea", ""));
            // The origin circle sits at the theta origin plus the canvas offset; the measure
            // circles and the center start at the offset itself until SetMeasureUI moves the
            // measure circles.
            CanvasMainModelShapes.Add(new CircleModel("origin", thetaOrigin.X + cx, thetaOrigin.Y + cy, 10));
            CanvasMainModelShapes.Add(new CircleModel("mea1", cx, cy, 10));
            CanvasMainModelShapes.Add(new CircleModel("mea2", cx, cy, 10));
            CanvasMainModelShapes.Add(new CircleModel("mea3", cx, cy, 10));
            CanvasMainModelShapes.Add(new CircleModel("mea4", cx, cy, 10));
            CanvasMainModelShapes.Add(new CircleModel("center", cx, cy, 10));
            FOV_count = VisionRecipeManager.GetFovCnt(_SubSysInfo);
            ThetaOrigin_X = thetaOrigin.X;
            ThetaOrigin_Y = thetaOrigin.Y;
            Reset();
        }

        /// <summary>
        /// Reads the first FOV_count measure slots, rotates them by AlignT degrees about the theta
        /// origin, adds AlignX and AlignY, and writes the results back, so each call compounds on
        /// the last. Example: theta origin (0,0), AlignT 90, AlignX 5, AlignY 0 turns point (10,0)
        /// into (5,10).
        /// </summary>
        private void Move(object obj)
        {
            var newPoints = new List<DoublePoint>();
            for (int i = 1; i <= FOV_count; i++)
            {
                if (i == 1)
                    newPoints.Add(new StaticPoint(MeasureX1, MeasureY1));
                else if (i == 2)
                    newPoints.Add(new StaticPoint(MeasureX2, MeasureY2));
                else if (i == 3)
                    newPoints.Add(new StaticPoint(MeasureX3, MeasureY3));
                else if (i == 4)
                    newPoints.Add(new StaticPoint(MeasureX4, MeasureY4));
            }

            var transformed = ApplyAlignment(newPoints, AlignT, AlignX, AlignY, thetaOrigin);
            for (int i = 1; i <= FOV_count; i++)
            {
                if (i == 1)
                {
                    MeasureX1 = transformed[0].X;
                    MeasureY1 = transformed[0].Y;
                }
                else if (i == 2)
                {
                    MeasureX2 = transformed[1].X;
                    MeasureY2 = transformed[1].Y;
                }
                else if (i == 3)
                {
                    MeasureX3 = transformed[2].X;
                    MeasureY3 = transformed[2].Y;
                }
                else if (i == 4)
                {
                    MeasureX4 = transformed[3].X;
                    MeasureY4 = transformed[3].Y;
                }
            }
            // Moves the circles and refreshes their tooltips before the path is rebuilt from the
            // same values.
            SetMeasureUI();

            var measurePath = new System.Text.StringBuilder();

            // The path starts at slot 1, adds a line to each further slot up to FOV_count and
            // closes with Z; with one FOV it is a single move followed by a close.
            measurePath.Append($"M {MeasureX1 + cx},{MeasureY1 + cy} ");
            for (int i = 2; i <= FOV_count; i++)
            {
                if (i == 2) measurePath.Append($"L {MeasureX2 + cx},{MeasureY2 + cy} ");
                else if (i == 3) measurePath.Append($"L {MeasureX3 + cx},{MeasureY3 + cy} ");
                else if (i == 4) measurePath.Append($"L {MeasureX4 + cx},{MeasureY4 + cy} ");
            }

            measurePath.Append("Z");

            MeaPos.PathData = measurePath.ToString();
            CollectionViewSource.GetDefaultView(CanvasMainModelShapes).Refresh();

        }

        /// <summary>
        /// Restores the recipe's reference state: colors, tooltips, FOV flags, reference path,
        /// measure points equal to the reference points, empty result paths, zeroed deltas and
        /// RMSE, and all three path toggles on. The optional argument lets the constructor call it
        /// directly as well as through ResetCommand.
        /// </summary>
        private void Reset(object obj = null)
        {
            NorPos.StrokeColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Cyan);
            IcpPos.StrokeColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.MediumPurple);
            RefPos.StrokeColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            MeaPos.StrokeColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
            MeaPos.Opacity = 0.8;

            CirclePoint("center").Tooltip = $"x : 0\ny : 0";

            // The origin tooltip is set only for a non-zero theta origin; otherwise it keeps its
            // previous text.
            if (thetaOrigin.X != 0 || thetaOrigin.Y != 0)
            {
                CirclePoint("origin")
                    .Tooltip = $"x : {thetaOrigin.X}\nY : {thetaOrigin.Y}";
            }

            Fov1 = Fov2 = Fov3 = Fov4 = "0";
            AlignType = _AlignRecipe.ProcParams.AlignMode.ToString();

            var points = new List<StaticPoint>();
            // Each case adds its FOV's reference point and falls through to the one below, so
            // FOV_count 3 adds fov_3, fov_2 and fov_1 in that order and leaves Fov4 at "0".
            // Insertion order does not matter because the list is sorted by quadrant next. Any
            // count outside 1 to 4 adds nothing, colors the center red and leaves refPoints empty.
            switch (FOV_count)
            {
                case 4: points.Add(VisionRecipeManager.GetRefPoint(_SubSysInfo, eFovId.fov_4)); Fov4 = "1*"; goto case 3;
                case 3: points.Add(VisionRecipeManager.GetRefPoint(_SubSysInfo, eFovId.fov_3)); Fov3 = "1*"; goto case 2;
                case 2: points.Add(VisionRecipeManager.GetRefPoint(_SubSysInfo, eFovId.fov_2)); Fov2 = "1*"; goto case 1;
                case 1: points.Add(VisionRecipeManager.GetRefPoint(_SubSysInfo, eFovId.fov_1)); Fov1 = "1*";
                    CirclePoint("center").FillColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                    break;

                default:
                    CirclePoint("center").FillColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    break;
            }

            // Sorting also copies each sorted point into its MeasureX/Y slot and shows only the
            // used circles, so after Reset the measure points sit on the reference points.
            refPoints = SortRefAndSetMeaPoint(points);
            SetMeasureUI();

            // Copies are made because AddOffsetsToPoints changes points in place, and refPoints
            // must stay in world coordinates for Align and RMSE.
            var toShow = new List<StaticPoint>();
            foreach (var p in refPoints)
            {
                toShow.Add(new StaticPoint(p.X, p.Y));
            }
            AddOffsetsToPoints(toShow, cx, cy);

            // Path (empty when no reference points were loaded)
            RefPos.PathData = toShow.Count == 0 ? "" : $"M {toShow[0].X},{toShow[0].Y} " +
                              string.Join(" ", Enumerable.Range(1, toShow.Count - 1)
                                                  .Select(i => $"L {toShow[i].X},{toShow[i].Y}")) +
                              " Z";

            // The result paths are cleared here; Move and Align redraw them.
            MeaPos.PathData = "";
            IcpPos.PathData = "";
            NorPos.PathData = "";

            // AlignResult info : reset all!
            AlignX = 0;
            AlignY = 0;
            AlignT = 0;
            _align_res = (0, 0, 0);
            _align_res_icp = (0, 0, 0);
            RMSE = RMSE_ICP = 0;
            AlignX_A = 0;
            AlignY_A = 0;
            AlignT_A = 0;
            AlignX_I = 0;
            AlignY_I = 0;
            AlignT_I = 0;

            // Assigning the toggles re-runs their setters, which makes the measure, aligned and
            // ICP paths visible again.
            IsChecked_N = IsChecked_M = true;
            IsChecked_I = true;
            CollectionViewSource.GetDefaultView(CanvasMainModelShapes).Refresh();

            if (FOV_count < 2)
            {
                InfoText = $"One-Point Align does not involve calulating T";
            }
            else
            {
                InfoText = $"This represents the measure points ( reset to referece points )";
            }

        }

        /// <summary>
        /// Fits the current measure points back onto the reference points. One FOV uses the
        /// aligner's single-point overload with a default Angle, two use its list overload, and
        /// three or four use the list overload plus CalculateICP. For one or two FOVs the ICP
        /// result is a copy of the aligner's, so both paths and both RMSE values match.
        /// </summary>
        private void Align(object obj)
        {
            // A FOV count outside 1–4 loaded no reference points, so there is nothing to align.
            if (refPoints.Count == 0) return;

            // refPoints_now collects the current measure slots and meaPoints_now the sorted
            // reference points; CalculateICP maps its first list onto its second, and
            // ApplyAlignment below moves refPoints_now.
            var refPoints_now = new List<DoublePoint>();
            var meaPoints_now = new List<DoublePoint>();

            for (int i = 1; i <= FOV_count; i++)
            {
                if (i == 1) refPoints_now.Add(new StaticPoint(MeasureX1, MeasureY1));
                else if (i == 2) refPoints_now.Add(new StaticPoint(MeasureX2, MeasureY2));
                else if (i == 3) refPoints_now.Add(new StaticPoint(MeasureX3, MeasureY3));
                else if (i == 4) refPoints_now.Add(new StaticPoint(MeasureX4, MeasureY4));
            }

            for (int i = 1; i <= FOV_count; i++)
            {
                if (i == 1) meaPoints_now.Add(new StaticPoint(refPoints[0].X, refPoints[0].Y));
                else if (i == 2) meaPoints_now.Add(new StaticPoint(refPoints[1].X, refPoints[1].Y));
                else if (i == 3) meaPoints_now.Add(new StaticPoint(refPoints[2].X, refPoints[2].Y));
                else if (i == 4) meaPoints_now.Add(new StaticPoint(refPoints[3].X, refPoints[3].Y));
            }

            AlignResult result;

            // align result : Base Method
            if (FOV_count < 2)
            {
                result = _Aligner.Align(
                        refPoints_now[0],
                        meaPoints_now[0],
                        new Angle(),
                        (int)_Calibrator.GetFlipY()
                    );

                _align_res = (result.Delta.X, result.Delta.Y, result.Delta.T.Degree);
                _align_res_icp = _align_res;
            }
            else if (FOV_count == 2)
            {
                result = _Aligner.Align(
                    refPoints_now,
                    meaPoints_now,
                    (int)_Calibrator.GetFlipY()
                );

                _align_res = (result.Delta.X, result.Delta.Y, result.Delta.T.Degree);
                _align_res_icp = _align_res;
            }
            else
            {
                result = _Aligner.Align(
                            refPoints_now,
                            meaPoints_now,
                            (int)_Calibrator.GetFlipY()
                        );

                // align result : our ICP

                var icp = CalculateICP(refPoints_now, meaPoints_now);

                // The aligner's delta is kept as returned, with its angle read in degrees.
                _align_res = (result.Delta.X, result.Delta.Y, result.Delta.T.Degree);
                // The ICP angle is in radians and is turned into degrees here, so both results
                // share the degree unit that ApplyAlignment expects. Its translation belongs to a
                // rotation about (0,0); ApplyAlignment rotates about the theta origin O, so the
                // shift becomes T - O + R(O).
                double c = Math.Cos(icp.Theta), s = Math.Sin(icp.Theta);
                _align_res_icp = (icp.T[0] - thetaOrigin.X + thetaOrigin.X * c - thetaOrigin.Y * s,
                                  icp.T[1] - thetaOrigin.Y + thetaOrigin.X * s + thetaOrigin.Y * c, icp.Theta * (180.0 / Math.PI));
            }

            // Compose transformed points clouds
            var paths = ApplyAlignment(refPoints_now, _align_res.T, _align_res.X, _align_res.Y, thetaOrigin);
            // Both deltas are applied about the theta origin to the same measure points, so the
            // two paths differ only by the fitted values.
            var icp_pth = ApplyAlignment(refPoints_now, _align_res_icp.T, _align_res_icp.X, _align_res_icp.Y, thetaOrigin);

            // RMSE
            RMSE = CalculateRMSE(refPoints, paths);
            // Both RMSE values pair refPoints with the transformed lists by index, which lines up
            // because every list was built slot by slot from 1 to FOV_count.
            RMSE_ICP = CalculateRMSE(refPoints, icp_pth);

            // Binding
            AlignX_A = _align_res.X;
            AlignY_A = _align_res.Y;
            AlignT_A = _align_res.T;

            AlignX_I = _align_res_icp.X;
            AlignY_I = _align_res_icp.Y;
            AlignT_I = _align_res_icp.T;

            var alignedPath = new System.Text.StringBuilder();

            // Each result path is drawn like the measure path in Move, from the transformed points
            // plus the canvas offset; the builder is then cleared and reused for the ICP path.
            alignedPath.Append($"M {paths[0].X + cx},{paths[0].Y + cy} ");
            for (int i = 2; i <= FOV_count; i++)
            {
                if (i == 2) alignedPath.Append($"L {paths[1].X + cx},{paths[1].Y + cy} ");
                else if (i == 3) alignedPath.Append($"L {paths[2].X + cx},{paths[2].Y + cy} ");
                else if (i == 4) alignedPath.Append($"L {paths[3].X + cx},{paths[3].Y + cy} ");
            }

            alignedPath.Append("Z");

            NorPos.PathData = alignedPath.ToString();

            alignedPath.Clear();

            alignedPath.Append($"M {icp_pth[0].X + cx},{icp_pth[0].Y + cy} ");
            for (int i = 2; i <= FOV_count; i++)
            {
                if (i == 2) alignedPath.Append($"L {icp_pth[1].X + cx},{icp_pth[1].Y + cy} ");
                else if (i == 3) alignedPath.Append($"L {icp_pth[2].X + cx},{icp_pth[2].Y + cy} ");
                else if (i == 4) alignedPath.Append($"L {icp_pth[3].X + cx},{icp_pth[3].Y + cy} ");
            }

            alignedPath.Append("Z");

            IcpPos.PathData = alignedPath.ToString();

            CollectionViewSource.GetDefaultView(CanvasMainModelShapes).Refresh();


        }

        private void Apply(object obj)
        {
        }

        /// <summary>
        /// Paints all four measure circles, sets their tooltips from the MeasureX/Y values and
        /// places them at those values plus the canvas offset. Slots beyond FOV_count are updated
        /// too but stay hidden, because only SortRefAndSetMeaPoint changes their visibility.
        /// </summary>
        private void SetMeasureUI()
        {
            CirclePoint("mea1").FillColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Pink);
            CirclePoint("mea2").FillColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Pink);
            CirclePoint("mea3").FillColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Pink);
            CirclePoint("mea4").FillColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Pink);


            // Tooltips show values to two decimals, each with its own sign.
            CirclePoint("mea1").Tooltip = $" x1 : {MeasureX1:F2}\n" +
                    $"y1 : {MeasureY1:F2}";

            CirclePoint("mea2").Tooltip = $" x2 : {MeasureX2:F2}\n" +
                    $"y2 : {MeasureY2:F2}";

            CirclePoint("mea3").Tooltip = $" x3 : {MeasureX3:F2}\n" +
                    $"y3 : {MeasureY3:F2}";

            CirclePoint("mea4").Tooltip = $" x4 : {MeasureX4:F2}\n" +
                    $"y4 : {MeasureY4:F2}";

            // SetTopLeft receives the Y coordinate first and the X coordinate second.
            CirclePoint("mea1").SetTopLeft(MeasureY1 + cy, MeasureX1 + cx);
            CirclePoint("mea2").SetTopLeft(MeasureY2 + cy, MeasureX2 + cx);
            CirclePoint("mea3").SetTopLeft(MeasureY3 + cy, MeasureX3 + cx);
            CirclePoint("mea4").SetTopLeft(MeasureY4 + cy, MeasureX4 + cx);
        }

        /// <summary>
        /// Hides all four measure circles, orders the points by quadrant rank and copies the sorted
        /// points into slots 1 to Count, showing just those circles. OrderBy is stable, so two
        /// points in the same quadrant keep their input order. With zero or more than four points
        /// no slot is written, but the sorted list is still returned.
        /// </summary>
        private List<StaticPoint> SortRefAndSetMeaPoint(List<StaticPoint> points)
        {
            CirclePoint("mea1").ShapeVisible = Visibility.Hidden;
            CirclePoint("mea2").ShapeVisible = Visibility.Hidden;
            CirclePoint("mea3").ShapeVisible = Visibility.Hidden;
            CirclePoint("mea4").ShapeVisible = Visibility.Hidden;

            var sortedPoints = points
                .OrderBy(p => GetQuadrantOrder(p))
                .ToList();

            switch (sortedPoints.Count)
            {
                case 4:
                    MeasureX4 = sortedPoints[3].X;
                    MeasureY4 = sortedPoints[3].Y;
                    CirclePoint("mea4").ShapeVisible = Visibility.Visible;
                    goto case 3;
                case 3:
                    MeasureX3 = sortedPoints[2].X;
                    MeasureY3 = sortedPoints[2].Y;
                    CirclePoint("mea3").ShapeVisible = Visibility.Visible;
                    goto case 2;
                case 2:
                    MeasureX2 = sortedPoints[1].X;
                    MeasureY2 = sortedPoints[1].Y;
                    CirclePoint("mea2").ShapeVisible = Visibility.Visible;
                    goto case 1;
                case 1:
                    MeasureX1 = sortedPoints[0].X;
                    MeasureY1 = sortedPoints[0].Y;
                    CirclePoint("mea1").ShapeVisible = Visibility.Visible;

                    break;
                default:
                    break;
            }

            return sortedPoints;

        }

        /// <summary>
        /// Sets the center circle's Left and Top to the given point minus the circle's
        /// EllipseWidth; for example, (400, 300) with width 10 gives Left 390 and Top 290.
        /// </summary>
        private void ResetCenter(double centerX, double centerY)
        {
            CirclePoint("center").Left = centerX - CirclePoint("center").EllipseWidth;
            CirclePoint("center").Top = centerY - CirclePoint("center").EllipseWidth;
        }

        /// <summary>
        /// Passes back the first shape with the given name, or null when none matches; the result
        /// is Circle for a circle and Path for anything else, including a missing shape.
        /// </summary>
        public eShapeType GetShape(string name, out MaterialToleranceTestModel shapemodel)
        {
            shapemodel = CanvasMainModelShapes.FirstOrDefault(shape => shape.Name == name);
            switch (shapemodel)
            {
                case CircleModel _: return eShapeType.Circle;
                case PathModel _: return eShapeType.Path;
                default: return eShapeType.Path;
            }
        }


        /// <summary>
        /// Ranks a point by quadrant, counterclockwise from +X,+Y. Points on an axis count as
        /// non-negative, so (0,-5) ranks 4 and (-3,0) ranks 2. Only a NaN coordinate fails all four
        /// tests; it ranks 0 and sorts first.
        /// </summary>
        private static int GetQuadrantOrder(StaticPoint p)
        {
            if (p.X >= 0 && p.Y >= 0) return 1; // first
            if (p.X < 0 && p.Y >= 0) return 2; // second
            if (p.X < 0 && p.Y < 0) return 3; // third
            if (p.X >= 0 && p.Y < 0) return 4; // forth
            return 0;
        }

        /// <summary>
        /// Changes the points in place, so callers pass copies when the originals must keep world
        /// coordinates.
        /// </summary>
        private static void AddOffsetsToPoints(List<StaticPoint> points, double cx, double cy)
        {
            foreach (var p in points)
            {
                p.X += cx;
                p.Y += cy;
            }
        }

        /// <summary>
        /// Same rotate-then-shift transform as the overload below, but it takes the angle in
        /// radians from delta.T and the shift from delta.X and delta.Y.
        /// </summary>
        private List<DoublePoint> ApplyAlignment(List<DoublePoint> points, AlignDelta delta, DoublePoint rotationCenter)
        {
            var transformed = new List<DoublePoint>();
            foreach (var p in points)
            {
                // 平移原點到旋轉中心
                double x = p.X - rotationCenter.X;
                double y = p.Y - rotationCenter.Y;

                // 旋轉
                double theta = delta.T.Radian;
                double xr = x * Math.Cos(theta) - y * Math.Sin(theta);
                double yr = x * Math.Sin(theta) + y * Math.Cos(theta);

                // 平移回原位並套用偏移量
                double newX = xr + rotationCenter.X + delta.X;
                double newY = yr + rotationCenter.Y + delta.Y;

                transformed.Add(new StaticPoint(newX, newY));
            }
            return transformed;
        }

        /// <summary>
        /// Rotates each point by t degrees about rotationCenter, then adds (x, y): new = R(p - C) +
        /// C + (x, y). Example: p (10, 0), C (5, 0), t 90 and x = y = 0 give (5, 5). The input list
        /// is left unchanged; new points are returned in the same order.
        /// </summary>
        private List<DoublePoint> ApplyAlignment(List<DoublePoint> points, double t, double x, double y, DoublePoint rotationCenter)
        {
            var transformed = new List<DoublePoint>();
            foreach (var p in points)
            {
                // 平移原點到旋轉中心
                double x_p = p.X - rotationCenter.X;
                double y_p = p.Y - rotationCenter.Y;

                // 旋轉
                double theta = t * (Math.PI / 180f);
                double xr = x_p * Math.Cos(theta) - y_p * Math.Sin(theta);
                double yr = x_p * Math.Sin(theta) + y_p * Math.Cos(theta);

                // 平移回原位並套用偏移量
                double newX = xr + rotationCenter.X + x;
                double newY = yr + rotationCenter.Y + y;

                transformed.Add(new StaticPoint(newX, newY));
            }
            return transformed;
        }

        /// <summary>
        /// Averages the squared distances over refPoints.Count and takes the root, pairing points
        /// by index, so meaPoints needs at least that many entries. A null list gives -1, and an
        /// empty refPoints gives NaN from 0/0. Example: references (0,0),(2,0) against (0,0),(2,2)
        /// give sqrt(4/2) ≈ 1.414.
        /// </summary>
        private static double CalculateRMSE(List<StaticPoint> refPoints, List<DoublePoint> meaPoints)
        {
            if (refPoints == null || meaPoints == null)
                return -1;
            int n = refPoints.Count;
            double sumSquaredDistances = 0;

            for (int i = 0; i < n; i++)
            {
                double dx = refPoints[i].X - meaPoints[i].X;
                double dy = refPoints[i].Y - meaPoints[i].Y;
                double distanceSquared = dx * dx + dy * dy;
                sumSquaredDistances += distanceSquared;
            }

            double mse = sumSquaredDistances / n;
            double rmse = Math.Sqrt(mse);
            return rmse;
        }

        /// <summary>
        /// Least-squares 2D rigid fit: it centers both sets on their centroids, takes the rotation
        /// from the summed cross and dot products of index-matched pairs, and picks the shift that
        /// sends the rotated meas centroid onto the refs centroid. R·p + T then maps meas onto
        /// refs, with R a rotation about (0,0). refs must hold at least meas.Count points.
        /// </summary>
        public static (double Theta, double[] T) CalculateICP(List<DoublePoint> meas, List<DoublePoint> refs)
        {
            int N = meas.Count;
            // Define C_theta (single point for the ICP center)
            DoublePoint C_theta = CalculateCentroid(meas);
            DoublePoint C_refs = CalculateCentroid(refs);

            // Center the points using C_theta
            List<DoublePoint> centeredMeas = CenterPoints(meas, C_theta);
            List<DoublePoint> centeredRefs = CenterPoints(refs, C_refs);

            // Compute the necessary sums for SVD calculation
            double sumXsXr = 0, sumXsYr = 0, sumYsXr = 0, sumYsYr = 0;

            // Example: centered meas (1,0),(-1,0) and refs (0,1),(0,-1) give sumXsYr 2 and the
            // other sums 0, so theta = atan2(2, 0) = π/2, a 90° counterclockwise turn.
            for (int i = 0; i < N; i++)
            {
                sumXsXr += centeredMeas[i].X * centeredRefs[i].X;
                sumXsYr += centeredMeas[i].X * centeredRefs[i].Y;
                sumYsXr += centeredMeas[i].Y * centeredRefs[i].X;
                sumYsYr += centeredMeas[i].Y * centeredRefs[i].Y;
            }

            // Calculate theta (rotation angle) using the centered points
            double theta = Math.Atan2(sumXsYr - sumYsXr, sumXsXr + sumYsYr);

            // Reapply rotation to the rotation center C_theta
            double[] T = new double[2];
            // Example: meas centroid (1,0), refs centroid (0,3) and theta 90° give R·C_theta =
            // (0,1), so T = (0,2).
            T[0] = C_refs.X - (C_theta.X * Math.Cos(theta) - C_theta.Y * Math.Sin(theta));
            T[1] = C_refs.Y - (C_theta.X * Math.Sin(theta) + C_theta.Y * Math.Cos(theta));

            return (theta, T);
        }

        /// <summary>
        /// Mean of the points; an empty list gives NaN coordinates from 0/0.
        /// </summary>
        private static DoublePoint CalculateCentroid(List<DoublePoint> points)
        {
            double sumX = 0, sumY = 0;
            foreach (var p in points)
            {
                sumX += p.X;
                sumY += p.Y;
            }
            return new StaticPoint { X = sumX / points.Count, Y = sumY / points.Count };
        }

        /// <summary>
        /// Returns new points shifted by minus the centroid; the input points are left unchanged.
        /// </summary>
        private static List<DoublePoint> CenterPoints(List<DoublePoint> points, DoublePoint centroid)
        {
            List<DoublePoint> centeredPoints = new List<DoublePoint>();
            foreach (var p in points)
            {
                centeredPoints.Add(new StaticPoint { X = p.X - centroid.X, Y = p.Y - centroid.Y });
            }
            return centeredPoints;
        }


    }


}
