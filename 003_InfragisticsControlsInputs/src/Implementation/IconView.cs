/*
 * Renders an icon inside a WPF Grid: a ContentControl holds a Viewbox, which stretches a Canvas
 * sized to the icon's view box. The canvas content is swapped between one path, several paths, an
 * image, a data template, or a shape tree built from parsed SVG. OnContainerProvided must run
 * before the Update methods, because it creates the canvas and path they use, and it then calls
 * the Model's OnViewReady. For SVG, each shape is sorted into lists by its ig-icon class names so
 * brushes can be applied per role later. The Model supplies size and view box values and receives
 * mouse enter, leave and click notifications.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;
using Path = System.Windows.Shapes.Path;

using System.Collections.Generic;
using System.Windows.Input;

using Infragistics;
using System.Text.RegularExpressions;

namespace Infragistics.Controls.Inputs.Implementation

{
    internal class IconView : InputViewBase, IIconView
    {
        public IconView()
        {

        }

        /// <summary>
        /// The model this view reads sizes and view box values from and reports mouse and click
        /// events to; it must be set before OnContainerProvided runs.
        /// </summary>
        public Icon Model { get; set; }
        public void OnInit()
        {

        }

        public bool Ready()
        {
            return true;
        }

        internal Grid Container { get; set; }


        private List<Action> _events = new List<Action>();

        // ### Native Controls ###
        public object NativeIcon { get { return _path; } }
        /// <summary>
        /// Returns the single Path created in OnContainerProvided, so it is null until a container
        /// has been provided.
        /// </summary>
        public object Path { get { return _path; } }
        /// <summary>
        /// Holds the paths built by the latest UpdateSVGPaths call with a non-empty array, one per
        /// input string in the same order.
        /// </summary>
        public object[] Paths { get { return _paths; } }
        public List<Tuple<SVGNode, object>> IconElements { get { return this._iconElements; } }
        public List<Tuple<SVGNode, object>> PrimaryFillElements { get { return this._primaryFillElements; } }
        public List<Tuple<SVGNode, object>> PrimaryStrokeElements { get { return this._primaryStrokeElements; } }
        public List<Tuple<SVGNode, object>> SecondaryFillElements { get { return this._secondaryFillElements; } }
        public List<Tuple<SVGNode, object>> SecondaryStrokeElements { get { return this._secondaryStrokeElements; } }
        /// <summary>
        /// Keyed by the full class name, such as a class starting with ig-icon-fill-, and listing
        /// every shape that carries that class.
        /// </summary>
        public FastIterationDictionary<string, List<Tuple<SVGNode, object>>> BrushFillElements { get { return this._brushFillElements; } }
        public FastIterationDictionary<string, List<Tuple<SVGNode, object>>> BrushStrokeElements { get { return this._brushStrokeElements; } }

        /// <summary>
        /// Shapes from the last UpdateSVG call that carried none of the recognized ig-icon classes.
        /// </summary>
        private List<Tuple<SVGNode, object>> _iconElements = new List<Tuple<SVGNode, object>>();
        private List<Tuple<SVGNode, object>> _primaryFillElements = new List<Tuple<SVGNode, object>>();
        private List<Tuple<SVGNode, object>> _primaryStrokeElements = new List<Tuple<SVGNode, object>>();

        private List<Tuple<SVGNode, object>> _secondaryFillElements = new List<Tuple<SVGNode, object>>();
        private List<Tuple<SVGNode, object>> _secondaryStrokeElements = new List<Tuple<SVGNode, object>>();

        private FastIterationDictionary<string, List<Tuple<SVGNode, object>>> _brushFillElements = new FastIterationDictionary<string, List<Tuple<SVGNode, object>>>();
        private FastIterationDictionary<string, List<Tuple<SVGNode, object>>> _brushStrokeElements = new FastIterationDictionary<string, List<Tuple<SVGNode, object>>>();

        /// <summary>
        /// Fixed at true, so callers always get the native Path objects.
        /// </summary>
        public bool UseNativePath { get { return true; } }

        private FontInfo _font;
        /// <summary>
        /// The SVG text last built by UpdateSVG; an identical string skips the rebuild.
        /// </summary>
        private string _currSvg;


        /// <summary>
        /// Builds the visual tree. The order matters: Container must be set before UpdateSize
        /// writes its size, and the canvas must exist before UpdateViewbox, which does nothing
        /// while the canvas is null.
        /// </summary>
        public void OnContainerProvided(object container)
        {
            // A null container is treated as a teardown: handlers are removed if content was
            // built, and nothing new is created.
            if (container == null) { if (_content != null) { UnhookEvents(); } return; }
            Container = (Grid)container;
            ContentControl cc = new ContentControl();
            _content = cc;
            Container.Children.Add(cc);

            UpdateSize();

            Viewbox viewbox = new Viewbox();
            // Fill scales the canvas to the container on both axes independently, so the icon can
            // distort when the view box and container ratios differ; ClipToBounds hides drawing
            // that lies outside the view box.
            viewbox.Stretch = Stretch.Fill;
            viewbox.ClipToBounds = true;

            Canvas canvas = new Canvas();
            // Centers the origin so any transform set later on the canvas pivots around its
            // middle.
            canvas.RenderTransformOrigin = new Point(0.5, 0.5);
            // A transparent background still takes part in hit testing, so clicks between shapes
            // reach the MouseDown handler.
            canvas.Background = new SolidColorBrush(Colors.Transparent);
            viewbox.Child = canvas;
            _viewbox = viewbox;
            _nativeSVGCanvas = canvas;

            UpdateViewbox();

            Path path = new Path();
            canvas.Children.Add(path);
            // With no SVGPath on the model, the path stays empty until UpdateSVGPath supplies
            // data.
            if (this.Model.SVGPath != null)
            {
                path.Data = PathGeometry.Parse(this.Model.SVGPath);
            }

            _path = path;
            _content.Content = _viewbox;

            _content.MouseDown += OnMouseDown;

            Container.MouseEnter += _mouseEnter;
            Container.MouseLeave += _mouseLeave;
            // Called last, once every element and handler exists, so the model can push its
            // current settings into this view.
            Model.OnViewReady();
        }

        /// <summary>
        /// Removes the handlers that OnContainerProvided and OnAttachedToUI add; it expects both
        /// _content and Container to be set.
        /// </summary>
        private void UnhookEvents()
        {
            _content.MouseDown -= OnMouseDown;
            Container.MouseEnter -= _mouseEnter;
            Container.MouseLeave -= _mouseLeave;
        }

        /// <summary>
        /// An ImageSource replaces the canvas content with one Image; a string is handled as a data
        /// or web URL; any other type throws.
        /// </summary>
        public void UpdateSource(object source)
        {
            if (source is ImageSource)
            {
                Image image = new Image();
                _nativeSVGCanvas.Children.Clear();
                _nativeSVGCanvas.Children.Add(image);
                image.Source = source as ImageSource;
                // Passes the image's own dimensions to the view box update in place of the 24 by
                // 24 default that UpdateViewbox uses.
                UpdateViewboxInternal(image.Source.Width, image.Source.Height);
                return;
            }
            if (source is string)
            {
                UpdateDataURL((string)source);
                return;
            }

            throw new Exception("Unsupported type provided as icon source.");
        }

        /// <summary>
        /// Shows arbitrary templated content in the canvas. The cast throws InvalidCastException
        /// when the object isn't a DataTemplate.
        /// </summary>
        public void UpdateDataTemplate(object dataTemplate, object context)
        {
            ContentPresenter cp = new ContentPresenter();
            cp.ContentTemplate = (DataTemplate)dataTemplate;
            cp.Content = context;

            _nativeSVGCanvas.Children.Clear();
            _nativeSVGCanvas.Children.Add(cp);
            UpdateViewbox();
        }

        /// <summary>
        /// Accepts an inline base64 image or an absolute http or https address. Any exception
        /// raised while decoding, loading or sizing is caught and discarded, so the caller never
        /// sees an error.
        /// </summary>
        public void UpdateDataURL(string dataURL)
        {
            try
            {
                BitmapSource source = null;
                if (dataURL.StartsWith("data:image"))
                {
                    // The lazy type group stops at the first comma and the data group takes the
                    // rest; for data:image/png;base64,AAAA the type is png;base64 and the data is
                    // AAAA.
                    Match match = Regex.Match(dataURL, @"data:image/(?<type>.+?),(?<data>.+)");
                    using (MemoryStream byteStream = new MemoryStream(Convert.FromBase64String(match.Groups["data"].Value)))
                    {
                        // OnLoad reads all bytes during Create, which lets the using block dispose
                        // the stream right after.
                        source = BitmapFrame.Create(byteStream,
                               BitmapCreateOptions.None,
                               BitmapCacheOption.OnLoad);
                    }
                }
                else if (dataURL.StartsWith("http://") || dataURL.StartsWith("https://"))
                {
                    // BeginInit and EndInit bracket the UriSource assignment so the bitmap begins
                    // loading only once its source has been set.
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(dataURL, UriKind.Absolute);
                    bitmapImage.EndInit();
                    source = bitmapImage;
                }

                Image image = new Image() { Source = source };
                _nativeSVGCanvas.Children.Clear();
                _nativeSVGCanvas.Children.Add(image);
                UpdateViewboxInternal(image.Source.Width, image.Source.Height);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Does nothing until OnContainerProvided has created _path. If other content has replaced
        /// the path, the canvas and the general icon list are cleared and the path is put back
        /// before its geometry is set.
        /// </summary>
        public void UpdateSVGPath(string svgPath)
        {
            if (_path != null)
            {
                UpdateViewbox();
                if (!_nativeSVGCanvas.Children.Contains(_path))
                {
                    if (_nativeSVGCanvas.Children.Count > 0)
                    {
                        _nativeSVGCanvas.Children.Clear();
                        _iconElements.Clear();
                    }
                    _nativeSVGCanvas.Children.Add(_path);
                }
                // PathGeometry.Parse throws FormatException for malformed path markup.
                _path.Data = PathGeometry.Parse(svgPath);
            }
        }

        /// <summary>
        /// The canvas is cleared even for a null or empty array, which leaves the icon blank.
        /// Otherwise each string becomes its own Path, so three strings give three Paths in _paths
        /// and on the canvas.
        /// </summary>
        public void UpdateSVGPaths(string[] svgPaths)
        {
            _nativeSVGCanvas.Children.Clear();
            if (svgPaths != null && svgPaths.Length > 0)
            {
                UpdateViewbox();
                _paths = new Path[svgPaths.Length];
                for (int i = 0; i < _paths.Length; i++)
                {
                    _paths[i] = new Path();
                    // Sets a miter limit of 1 on every generated path.
                    _paths[i].StrokeMiterLimit = 1;
                    _paths[i].Data = PathGeometry.Parse(svgPaths[i]);
                    this._nativeSVGCanvas.Children.Add(_paths[i]);
                }
            }
        }


        /// <summary>
        /// Parses SVG markup and rebuilds the canvas from it. NotifyIconTypeChanged resets
        /// _currSvg, which makes the next call rebuild even when the text is the same.
        /// </summary>
        public void UpdateSVG(string svg)
        {
            if (_currSvg == svg)
                return;

            _currSvg = svg;
            SVGNode node = SVGParser.Parse(svg);
            // Only a parse result whose type is Root is built; any other result leaves the current
            // content and lists untouched.
            if (node != null && node.NodeType == SVGNodeType.Root)
            {
                SVGRoot root = (SVGRoot)node;
                // An explicit view box on the model (all four values set) wins over the SVG's own,
                // and so does an SVG without one; in both cases NaN tells the model to ignore the
                // SVG's view box. Otherwise the SVG's values are passed on, for example 0, 0, 24,
                // 24.
                if (root.ViewBox.IsEmpty || (!Double.IsNaN(Model.ViewBoxLeft) && !Double.IsNaN(Model.ViewBoxTop) && !Double.IsNaN(Model.ViewBoxWidth) && !Double.IsNaN(Model.ViewBoxHeight)))
                {
                    Model.UpdateViewboxFromUserSVG(double.NaN, double.NaN, double.NaN, double.NaN);
                }
                else
                {
                    Model.UpdateViewboxFromUserSVG(root.ViewBox.X, root.ViewBox.Y, root.ViewBox.Width, root.ViewBox.Height);
                }

                // All lists are emptied together with the canvas so no entry refers to a shape
                // from an earlier SVG.
                _nativeSVGCanvas.Children.Clear();
                _iconElements.Clear();
                _primaryFillElements.Clear();
                _primaryStrokeElements.Clear();
                _secondaryFillElements.Clear();
                _secondaryStrokeElements.Clear();
                _brushFillElements.Clear();
                _brushStrokeElements.Clear();
                // The root node is kept in Tag, and each group canvas and shape below it likewise
                // keeps its source node in Tag.
                _nativeSVGCanvas.Tag = root;
                BuildTree(node, _nativeSVGCanvas);
            }
        }

        /// <summary>
        /// Walks the node's children depth first and appends WPF elements to parent in document
        /// order. Groups become nested Canvases; path, line, rect, circle and ellipse nodes become
        /// shapes; any other node type is skipped.
        /// </summary>
        private void BuildTree(SVGNode root, Canvas parent)
        {
            if (root.NodeType == SVGNodeType.Root)
            {
                if (root.Transform != null)
                {
                    // The root transform is applied to the top canvas itself, so it affects every
                    // element drawn under it.
                    NativeUI.SetTransform(parent, root.Transform);
                }
            }
            for (int i = 0; i < root.Children.Count; i++)
            {
                SVGNode node = root.Children[i];
                if (node.NodeType == SVGNodeType.Group)
                {
                    Canvas canvas = new Canvas();
                    NativeUI.SetTransform(canvas, node.Transform);
                    canvas.Tag = node;
                    // Children are built into the group canvas before that canvas is added to its
                    // parent.
                    BuildTree(node, canvas);
                    parent.Children.Add(canvas);
                    continue;
                }
                Shape shape = null;
                if (node.NodeType == SVGNodeType.Path)
                {
                    SVGPath path = (SVGPath)node;
                    Path p = new Path();
                    p.Data = path.Data;
                    p.Tag = path;

                    shape = p;

                    parent.Children.Add(p);
                }
                else if (node.NodeType == SVGNodeType.Line)
                {
                    SVGLine line = (SVGLine)node;
                    Line l = new Line();
                    l.X1 = line.X1;
                    l.X2 = line.X2;
                    l.Y1 = line.Y1;
                    l.Y2 = line.Y2;
                    l.Tag = line;

                    shape = l;

                    parent.Children.Add(l);
                }
                else if (node.NodeType == SVGNodeType.Rect)
                {
                    SVGRect rect = (SVGRect)node;
                    Rectangle r = new Rectangle();
                    r.Width = rect.Width;
                    r.Height = rect.Height;
                    // A missing radius takes the other axis's value, and 0 if both are missing: RX
                    // 4 with RY unset gives rounded corners of 4 by 4.
                    r.RadiusX = !Double.IsNaN(rect.RX) ? rect.RX : !Double.IsNaN(rect.RY) ? rect.RY : 0;
                    r.RadiusY = !Double.IsNaN(rect.RY) ? rect.RY : !Double.IsNaN(rect.RX) ? rect.RX : 0;
                    r.Tag = rect;

                    shape = r;

                    parent.Children.Add(r);
                }
                else if (node.NodeType == SVGNodeType.Circle || node.NodeType == SVGNodeType.Ellipse)
                {
                    // Circles and ellipses share SVGEllipse, so both map to an Ellipse element.
                    SVGEllipse ellipse = (SVGEllipse)node;
                    Ellipse e = new Ellipse();

                    e.Width = ellipse.RadiusX * 2;
                    e.Height = ellipse.RadiusY * 2;

                    // A WPF Ellipse is placed by its top-left corner, not its center: a center of
                    // 12 with a radius of 5 gives a width of 10 and a left edge of 7.
                    Canvas.SetLeft(e, ellipse.CenterX - ellipse.RadiusX);
                    Canvas.SetTop(e, ellipse.CenterY - ellipse.RadiusY);
                    e.Tag = ellipse;

                    shape = e;

                    parent.Children.Add(e);
                }

                if (shape != null)
                {
                    // Every shape created above comes from a presentation node, so the shared
                    // stroke, opacity and transform settings are copied here.
                    SVGPresentationNode presentationNode = (SVGPresentationNode)node;

                    NativeUI.SetTransform(shape, presentationNode.Transform);

                    NativeUI.SetStrokeWidth(shape, presentationNode.StrokeThickness);
                    shape.StrokeLineJoin = presentationNode.StrokeLineJoin;
                    shape.StrokeStartLineCap = presentationNode.StrokeLineCap;
                    shape.StrokeEndLineCap = presentationNode.StrokeLineCap;
                    shape.StrokeMiterLimit = presentationNode.StrokeMiterLimit;
                    shape.Opacity = presentationNode.Opacity;

                    // The dash values are copied one by one into a new DoubleCollection, because
                    // the Shape property takes that type.
                    if (presentationNode.StrokeDashArray != null)
                    {
                        DoubleCollection dashStrokes = new DoubleCollection();
                        foreach (double s in presentationNode.StrokeDashArray)
                        {
                            dashStrokes.Add(s);
                        }
                        shape.StrokeDashArray = dashStrokes;
                    }

                    bool customFill = false;
                    if (presentationNode.Classes != null)
                    {
                        // Splitting on single spaces means one shape can match several classes and
                        // join several lists. Empty entries produced by repeated spaces match no
                        // rule and are ignored.
                        string[] classes = presentationNode.Classes.Split(' ');
                        for (int c = 0; c < classes.Length; c++)
                        {
                            // The dictionary key is the full class name, so each distinct fill
                            // class gets its own list of shapes.
                            if (classes[c].StartsWith("ig-icon-fill-"))
                            {
                                if (_brushFillElements.ContainsKey(classes[c]))
                                {
                                    _brushFillElements[classes[c]].Add(new Tuple<SVGNode, object>(presentationNode, shape));
                                }
                                else
                                {
                                    _brushFillElements[classes[c]] = new List<Tuple<SVGNode, object>>() { new Tuple<SVGNode, object>(presentationNode, shape) };
                                }
                                customFill = true;
                            }
                            else if (classes[c].StartsWith("ig-icon-stroke-"))
                            {
                                if (_brushStrokeElements.ContainsKey(classes[c]))
                                {
                                    _brushStrokeElements[classes[c]].Add(new Tuple<SVGNode, object>(presentationNode, shape));
                                }
                                else
                                {
                                    _brushStrokeElements[classes[c]] = new List<Tuple<SVGNode, object>>() { new Tuple<SVGNode, object>(presentationNode, shape) };
                                }
                                customFill = true;
                            }
                            else if (classes[c] == "ig-icon-primary-fill")
                            {
                                _primaryFillElements.Add(new Tuple<SVGNode, object>(presentationNode, shape));
                                customFill = true;
                            }
                            else if (classes[c] == "ig-icon-primary-stroke")
                            {
                                _primaryStrokeElements.Add(new Tuple<SVGNode, object>(presentationNode, shape));
                                customFill = true;
                            }
                            else if (classes[c] == "ig-icon-secondary-fill")
                            {
                                _secondaryFillElements.Add(new Tuple<SVGNode, object>(presentationNode, shape));
                                customFill = true;
                            }
                            else if (classes[c] == "ig-icon-secondary-stroke")
                            {
                                _secondaryStrokeElements.Add(new Tuple<SVGNode, object>(presentationNode, shape));
                                customFill = true;
                            }
                        }
                    }

                    // Only a shape that matched no ig-icon class joins the general list, so every
                    // shape is found either in that list or in one or more role lists.
                    if (!customFill)
                    {
                        _iconElements.Add(new Tuple<SVGNode, object>(presentationNode, shape));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the model's desired size onto the Grid; Container must already be set.
        /// </summary>
        public void UpdateSize()
        {
            var desiredSize = this.Model.GetDesiredSize();
            Container.Width = desiredSize.Width;
            Container.Height = desiredSize.Height;
        }

        public void UpdateViewbox()
        {
            UpdateViewboxInternal(24d, 24d);
        }

        /// <summary>
        /// Sizes the canvas to the model's view box and moves it by the negated left and top
        /// values, so the view box corner sits at the canvas origin: a left of 2 and top of 3 give
        /// a translation of -2 and -3. The Viewbox then scales that area to fill the container.
        /// </summary>
        private void UpdateViewboxInternal(double defaultWidth, double defaultHeight)
        {
            if (_nativeSVGCanvas != null)
            {
                double offsetX = Model.ActualViewBoxLeft;
                double offsetY = Model.ActualViewBoxTop;
                double width = Model.ActualViewBoxWidth;
                double height = Model.ActualViewBoxHeight;

                offsetX = -offsetX;
                offsetY = -offsetY;

                _nativeSVGCanvas.Width = width;
                _nativeSVGCanvas.Height = height;
                _nativeSVGCanvas.RenderTransform = new TranslateTransform() { X = offsetX, Y = offsetY };
            }
        }

        /// <summary>
        /// Both sides come from GetRemSize(1.5), so the default size is always square.
        /// </summary>
        public Size GetDefaultSize()
        {
            return new Size(GetRemSize(1.5), GetRemSize(1.5));
        }

        public void OnInputIdChanged()
        {
            Ready();
        }

        Viewbox _viewbox;
        Canvas _nativeSVGCanvas;
        private Path _path;
        private Path[] _paths;
        private ContentControl _content;

        private void _mouseEnter(object sender, MouseEventArgs e)
        {
            this.Model.OnMouseEnter();
        }
        private void _mouseLeave(object sender, MouseEventArgs e)
        {
            this.Model.OnMouseLeave();
        }

        /// <summary>
        /// Marks the view attached and subscribes the container's enter and leave handlers.
        /// </summary>
        public void OnAttachedToUI()
        {
            _attached = true;
            this.Container.MouseEnter += _mouseEnter;
            this.Container.MouseLeave += _mouseLeave;
        }

        /// <summary>
        /// Marks the view detached and removes the mouse handlers through UnhookEvents.
        /// </summary>
        public void OnDetachedFromUI()
        {
            _attached = false;
            UnhookEvents();
        }
        private bool _attached = true;

        /// <summary>
        /// A null fontInfo changes nothing, and each unset field leaves the current value in place.
        /// Because the values go on the ContentControl, text inside templated content inherits
        /// them.
        /// </summary>
        public void UpdateTextStyle(FontInfo fontInfo)
        {
            if (fontInfo != null)
            {
                if (fontInfo.FontFamily != null)
                {
                    _content.FontFamily = fontInfo.FontFamily;
                }
                if (fontInfo.FontSize.HasValue)
                {
                    _content.FontSize = (double)fontInfo.FontSize.Value;
                }
                if (fontInfo.FontStretch.HasValue)
                {
                    _content.FontStretch = fontInfo.FontStretch.Value;
                }
                if (fontInfo.FontStyle.HasValue)
                {
                    _content.FontStyle = fontInfo.FontStyle.Value;
                }
                if (fontInfo.FontWeight.HasValue)
                {
                    _content.FontWeight = fontInfo.FontWeight.Value;
                }
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Model.OnClick();
        }

        /// <summary>
        /// Matches the element against Path, Line, Rectangle and Ellipse in that order and wraps it
        /// with a fixed name for its kind; any other element gives null.
        /// </summary>
        public PrimitiveVisualData GetVisualData(object s)
        {
            object o = ToInternal(s);
            if (o is Path) { return new PathVisualData("path1", (Path)o); }
            if (o is Line) { return new LineVisualData("line1", (Line)o); }
            if (o is Rectangle) { return new RectangleVisualData("rect1", (Rectangle)o); }
            if (o is Ellipse) { return new EllipseVisualData("ellipse1", (Ellipse)o); }

            return null;
        }

        private object ToInternal(object s)
        {
            return s;
        }

        public PrimitiveVisualData[] GetShapeVisualData()
        {
            List<PrimitiveVisualData> shapes = new List<PrimitiveVisualData>();
            GetShapeVisualData(shapes, this._nativeSVGCanvas);
            return shapes.ToArray();
        }

        /// <summary>
        /// Collects shape data depth first. A child that is not a recognized shape is searched
        /// again only if it is a Canvas, so images and template presenters add nothing.
        /// </summary>
        private void GetShapeVisualData(List<PrimitiveVisualData> shapes, object element)
        {
            if (element is Canvas)
            {
                foreach (object o in ((Canvas)element).Children)
                {
                    PrimitiveVisualData pvd = this.GetVisualData(o);
                    if (pvd != null)
                    {
                        shapes.Add(pvd);
                    }
                    else
                    {
                        GetShapeVisualData(shapes, o);
                    }
                }
            }
        }

        /// <summary>
        /// For any icon type except Default, clearing the cached SVG makes the next UpdateSVG
        /// rebuild from scratch.
        /// </summary>
        public void NotifyIconTypeChanged()
        {
            if (this.Model.IconType != Infragistics.Controls.IconType.Default)
            {
                this._currSvg = null;
            }
        }

        /// <summary>
        /// Resets the view box to the model's values, then removes all canvas content; the role
        /// lists are left as they are.
        /// </summary>
        public void Clear()
        {
            this.UpdateViewbox();
            this._nativeSVGCanvas.Children.Clear();
        }
    }
}
