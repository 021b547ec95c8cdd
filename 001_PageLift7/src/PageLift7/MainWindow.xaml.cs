using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using PageLiftLib7;
using System.Windows.Threading;
using System.Drawing.Printing;

namespace PageLift7
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //Variables
        private ViewModel.AppControls controls;
        IntPtr handleMainWindow = IntPtr.Zero;
        private Boolean rotationChanged = false;
        private Boolean ellipseCaptured = false;

        public MainWindow()
        {
            InitializeComponent();
            controls = new ViewModel.AppControls();
            DataContext = controls;
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                 if (controls.Stage == ViewModel.AppControls.AppStages.TakePhoto) //only refresh if taking photo, otherwise may throw excpetion 
                    RefreshCameraDisplay();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Save off the window handle
            handleMainWindow = new WindowInteropHelper(this).Handle;

            // Detect display orientation change                            
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(OrientationChanged);
            // Applies the initial layout. The window handle is saved first because the camera
            // refresh passes it on.
            OrientationChanged(null, null);            
        }

        private void borderPreview_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass. The flag limits the resize to the first
            // pass after an orientation change, when the new grid row and column have taken
            // effect.
            if (rotationChanged)
            {
                // ResizeVideoWindow indexes comboResolutions.Items, so it needs at least one
                // entry.
                if (comboResolutions.Items.Count > 0)
                {
                    // Refresh the video window size
                    ResizeVideoWindow(comboResolutions.IsEnabled);
                }

                rotationChanged = false;
            }

        }        

        private void Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Get the the boundary area for the edit image
            if ((sender as Border).IsVisible)
            {
                // The usable edit area is 24 smaller than the border in each direction. It is
                // measured only when the border becomes visible, so later resizes are not picked
                // up.
                controls.BorderHeight = (sender as Border).ActualHeight - 24;
                controls.BorderWidth = (sender as Border).ActualWidth - 24;
            }
        }

        /// <summary>
        /// Clamps a point, in EditImage coordinates, to the range 0..ActualWidth by
        /// 0..ActualHeight.
        /// </summary>
        private void KeepWithinImageBoundary(ref double x, ref double y)
        {
            double xMax = EditImage.ActualWidth;
            double yMax = EditImage.ActualHeight;

            // Ensure the edit corners don't stray past the boundary of the image           
            if (x < 0)
                x = 0;

            if (y < 0)
                y = 0;

            if (x >= xMax)
                x = xMax;

            if (y >= yMax)
                y = yMax;
        }

        private void ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture mouse event for mouse move
            Mouse.Capture(sender as UIElement);
            ellipseCaptured = true;
        }

        private void ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseMove also fires when the pointer only hovers, so corners move only between
            // button down and button up.
            if (ellipseCaptured)
            {
                // Get the position of mouse relative to the "edit image"
                // Positions are taken relative to EditImage, so corner margins are in image
                // coordinates.
                double x = e.GetPosition(EditImage).X;
                double y = e.GetPosition(EditImage).Y;

                // Corner cannot go outside the image
                KeepWithinImageBoundary(ref x, ref y);

                // All four ellipses share these handlers through one style. OriginalSource tells
                // which corner is dragged, and the capture keeps it the source even when the
                // pointer leaves the ellipse.
                if (e.OriginalSource == UpperLeftCorner)
                {
                    controls.UpperLeftCornerMargin = new Thickness(x, y, 0, 0);
                }
                else if (e.OriginalSource == UpperRightCorner)
                {
                    controls.UpperRightCornerMargin = new Thickness(x, y, 0, 0);
                }
                else if (e.OriginalSource == LowerLeftCorner)
                {
                    controls.LowerLeftCornerMargin = new Thickness(x, y, 0, 0);
                }
                else if (e.OriginalSource == LowerRightCorner)
                {
                    controls.LowerRightCornerMargin = new Thickness(x, y, 0, 0);
                }

                // Edges are rebuilt from the new corner margins before the shape is checked.
                controls.AdjustEdges();
                controls.CheckQuadrilateral();
            }
        }

        private void ellipse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release mouse event
            Mouse.Capture(null);
            ellipseCaptured = false;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This handler is attached to both the window and a grid. It acts only while the share
            // listing is shown.
            if (controls.Stage == ViewModel.AppControls.AppStages.Share)
            {
                // Tapping anywhere on the screen removes the Share listing
                controls.ShowShare = Visibility.Collapsed;
                controls.Stage = ViewModel.AppControls.AppStages.PreView;
            }
        }

        private void StackPanel_Email(object sender, MouseButtonEventArgs e)
        {
            // Email the enhanced image
            controls.EmailImage.Execute(null);
        }

        private void StackPanel_Print(object sender, MouseButtonEventArgs e)
        {
            // Print the enhanced image
            controls.PrintImage.Execute(null);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The video window exists only in the photo stage.
            if (controls.Stage == ViewModel.AppControls.AppStages.TakePhoto)
            {
                // Windows size has changed, so we need to resize the camera device
                ResizeVideoWindow(comboResolutions.IsEnabled);
            }
        }

        private void OrientationChanged(object sender, EventArgs e)
        {
            // Get the screen orientation
            rotationChanged = controls.Stage == ViewModel.AppControls.AppStages.TakePhoto;
            // A square screen counts as portrait.
            if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
            {
                // Upper left list is on the left side, enhanced image on the right side
                controls.ScreenMode = ViewModel.AppControls.ScreenOrientationModes.Landscape;
                Grid.SetRow(UpperLeftStackPanel, 1);
                Grid.SetColumn(UpperLeftStackPanel, 0);
                Grid.SetRow(gridEnhanced, 1);
                Grid.SetColumn(gridEnhanced, 1);
                gridContent.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                gridContent.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                gridContent.Margin = new Thickness(84, 0, 80, 10);
                // Help overlay takes 20% of screen width in landscape, e.g. 384 of 1920, and 60%
                // in portrait.
                EditHelpGrid.Width = 0.20 * SystemParameters.PrimaryScreenWidth;
                panelLeftButtons.Margin = new Thickness(80, 0, 0, 0);
                panelRightButtons.Margin = new Thickness(0, 0, 80, 0);

                Grid.SetRow(gridCameraView, 1);
                Grid.SetColumn(gridCameraView, 1);
                gridCameraView.Margin = new Thickness(0, 0, 0, 0);                
                if (controls.Stage == ViewModel.AppControls.AppStages.PreView)
                {
                    controls.ShowZoom = Visibility.Visible;
                }
            }
            else
            {
                // Upper left list is on the top, enhanced image on the bottom
                controls.ScreenMode = ViewModel.AppControls.ScreenOrientationModes.Portrait;

                // Styling for the browse and lists
                Grid.SetRow(UpperLeftStackPanel, 0);
                Grid.SetColumn(UpperLeftStackPanel, 0);

                // Styling for the Enhanced image
                Grid.SetRow(gridEnhanced, 1);
                Grid.SetColumn(gridEnhanced, 0);

                // Styling for the content grid (contains the browse, lists, original image, edit image and enhanced images)
                gridContent.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                gridContent.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
                gridContent.Margin = new Thickness(40, 0, 40, 10);

                // Styling for the help overlay
                EditHelpGrid.Width = 0.60 * SystemParameters.PrimaryScreenWidth;

                // Styling for the bottom bar
                panelLeftButtons.Margin = new Thickness(40, 0, 0, 0);
                panelRightButtons.Margin = new Thickness(0, 0, 40, 0);

                // Styling for the camera grid
                Grid.SetRow(gridCameraView, 1);
                Grid.SetColumn(gridCameraView, 0);
                gridCameraView.Margin = new Thickness(0, 100, 0, 0);                
                if (controls.Stage == ViewModel.AppControls.AppStages.PreView)
                {
                    controls.ShowZoom = Visibility.Collapsed;
                }
            }

            // Rebuilds the preview now. borderPreview_LayoutUpdated resizes it again once layout
            // reflects the new placement.
            if (rotationChanged)
                RefreshCameraDisplay();
        }

        private void comboResolutions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshCameraDisplay();
        }

        private void RefreshCameraDisplay()
        {
            // No resolution is selected, so there is nothing to build a graph from.
            if (comboResolutions.SelectedIndex < 0)
            {
                return;
            }

            // If the current camera is gone, only the list is refreshed. No graph is built until a
            // selection triggers this again.
            if (!controls.FindCamera(controls.CurrentCamera))
            {
                // Does a refresh of the camera list
                controls.RefreshCameraList();
                return;
            }

            // Have to do this to prevent an unmanaged exception if a preview stream is playing
            controls.CameraDevices.ConfigVideoWindow(handleMainWindow, 0, 0, 0, 0);

            // Build the filter graph
            DsCamera.ResolutionStrings res = comboResolutions.Items[comboResolutions.SelectedIndex] as DsCamera.ResolutionStrings;
            // SetupGraph takes height before width. A graph that cannot be built is reported, and
            // the camera stage is left as Back leaves it.
            try
            {
                controls.CameraDevices.SetupGraph(controls.CurrentCamera, res.Resolution.Height, res.Resolution.Width, (short)res.Resolution.BitDepth, handleMainWindow);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PageLift");
                controls.Back.Execute(null);
                return;
            }

            // Show the video window
            ResizeVideoWindow(comboResolutions.IsEnabled);
            
            // Take picture event
            controls.CameraDevices.InitPictureReadyEvent();
        }

        private void comboResolutions_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ResizeVideoWindow(comboResolutions.IsEnabled);
        }

        private void ResizeVideoWindow(Boolean showWindow)
        {
            if (controls.CameraDevices == null)
            {
                return;
            }

            // Resize the video window; must prevent a unmanaged exception from occurring
            controls.CameraDevices.ConfigVideoWindow(handleMainWindow, 0, 0, 0, 0);

            if (showWindow) // Need to check this flag, as comboBoxResolutions can have items in it, but is not visible
            {                
                // Get posistion / size for camera view while keeping zoom factor
                Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                
                // Obtain the resolution ( width and height )
                DsCamera.ResolutionStrings res = comboResolutions.Items[comboResolutions.SelectedIndex] as DsCamera.ResolutionStrings;
                
                double scaleRatio = 0;
                
                int width = 0;
                int height = 0;

                // Initialize display mode
                DsCamera.DisplayMode mode = new DsCamera.DisplayMode();

                // Scale the camera view according to orientation
                if ((mode.RotationAngle == 1008) ||
                    (mode.RotationAngle == 1010))
                {   
                    // Calculate the scaling ratio
                    scaleRatio = Math.Min(borderPreview.ActualWidth / res.Resolution.Width, borderPreview.ActualHeight / res.Resolution.Height);

                    // Scale the camera width/height
                    width = (int)(res.Resolution.Width * m.M11 * scaleRatio) - 3;
                    height = (int)(res.Resolution.Height * m.M11 * scaleRatio) - 3;
                }
                else
                {
                    // Calculate the scaling ratio
                    scaleRatio = Math.Min(borderPreview.ActualWidth / res.Resolution.Height, borderPreview.ActualHeight / res.Resolution.Width);

                    // Scale the camera width/height
                    width = (int)(res.Resolution.Height * m.M11 * scaleRatio) - 3;
                    height = (int)(res.Resolution.Width * m.M11 * scaleRatio) - 3;
                }

                // Calculate position of camera within the border
                Point p = borderPreview.TranslatePoint(new Point(0, 0), this);
                
                // Centres the video inside borderPreview in device pixels, plus 1. Example: with
                // border width 800 and M11 1.5, a width of 957 gives (1200 - 957) / 2 = 121
                // (integer division), so x = p.X * 1.5 + 122.
                int x = (int)((p.X) * m.M11) + (((int)(borderPreview.ActualWidth * m.M11) - width) / 2) + 1;
                int y = (int)((p.Y) * m.M11) + (((int)(borderPreview.ActualHeight * m.M11) - height) / 2) + 1;

                // Shrinks the window by one more pixel after the +1 offset, so it stays inside the
                // centred area.
                controls.CameraDevices.ConfigVideoWindow(handleMainWindow, x, y, width - 1, height - 1);
            }
        }
    }
}
