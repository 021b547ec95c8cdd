    /*
     * A WPF view model that turns a photo of a page into an enhanced document image and exposes
     * every screen action as a bound command. An image comes either from a file or from a
     * DirectShow camera snapshot. It is re-encoded as JPEG, passed to DocEnhanceProxy for corner
     * detection, and then enhanced into _enhancedImageStream, which feeds both the on-screen
     * enhanced image and the save, print and email paths. The Stage property drives almost all
     * visibility flags, and most commands end by re-enumerating cameras. Callers must keep two
     * orders: image DPI must be known before detection, because corner margins are scaled by it,
     * and Stage must be set before fit-to-screen runs, because that command picks its target image
     * by stage.
     */
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Printing;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using DirectShowLib;
    using Microsoft.Win32;
    using PageLift7.Resources;
    using PDFWriterLegacy;

namespace PageLift7.ViewModel
{
    /// <summary>
    /// Holds all screen state as bindable properties; those set through SetProperty raise change
    /// notifications, while the plain setters (sizes, DPI, zoom factor, border size, screen mode)
    /// do not.
    /// </summary>
    public class AppControls : ViewModelPropertyHandler
    {
        /// <summary>
        /// Detected corners in image pixels. It is written by detection, rewritten from the corner
        /// margins before and after enhancement, and read to draw the edges over the original
        /// image.
        /// </summary>
        private PageLiftLib7.Quadrilateral _quadrilateral;
        /// <summary>
        /// Replaced on each detection; EnhanceDocument(Stream) later calls Enhance on this same
        /// instance, so detection must have run at least once before any enhancement.
        /// </summary>
        private DocEnhanceProxy _docEnhanceProxy;
        /// <summary>
        /// Backs EnhancedImageSource, which reads from it through StreamSource, and is decoded
        /// again by RotateImagePerUserAction when saving or sharing; EnhanceDocument replaces it
        /// with a new stream on every run.
        /// </summary>
        private System.IO.MemoryStream _enhancedImageStream;
        /// <summary>
        /// Available display width in device-independent units; fit-to-screen and zoom-out divide
        /// it by the image width, so it must be set before those commands run.
        /// </summary>
        private double _borderWidth;
        private double _borderHeight;

        /// <summary>
        /// Builds every command first, then the camera list, and assigns Stage last so that the
        /// stage setter can lay out the welcome screen using flags that already hold their initial
        /// values.
        /// </summary>
        public AppControls()
        {
            // init  
            _loadImage = new ViewModelCommandHandler(this.LoadImageCmd); 
            _saveImage = new ViewModelCommandHandler(this.SaveImageCmd);  
            _shareImage = new ViewModelCommandHandler(this.ShareImageCmd);  
            _cancelPageLift = new ViewModelCommandHandler(this.CancelPageLiftCmd);  
            _PageLift = new ViewModelCommandHandler(this.PageLiftCmd);  
            _resetEdit = new ViewModelCommandHandler(this.ResetEditCmd);  
            _editImage = new ViewModelCommandHandler(this.EditImageCmd);  
            _rotateCounterClockwise = new ViewModelCommandHandler(this.RotateCounterClockwiseCmd);  
            _rotateClockwise = new ViewModelCommandHandler(this.RotateClockwiseCmd);  
            _zoomInImage = new ViewModelCommandHandler(this.ZoomInImageCmd);  
            _zoomOutImage = new ViewModelCommandHandler(this.ZoomOutImageCmd);  
            _actualSizeImage = new ViewModelCommandHandler(this.ActualSizeImageCmd);  
            _fitToScreenImage = new ViewModelCommandHandler(this.FitToScreenImageCmd);  
            _back = new ViewModelCommandHandler(this.BackCmd);
            _printImage = new ViewModelCommandHandler(this.PrintImageCmd);
            _emailImage = new ViewModelCommandHandler(this.EmailImageCmd);
            _takePhoto = new ViewModelCommandHandler(this.TakePhotoCmd); 
            _snapPhoto = new ViewModelCommandHandler(this.SnapPhotoCmd);
            _retake = new ViewModelCommandHandler(this.RetakeCmd);
            _photoOk = new ViewModelCommandHandler(this.PhotoOkCmd);
            _changeCamera = new ViewModelCommandHandler(this.ChangeCameraCmd);
            // Enumerating cameras here lets the camera button start enabled only when at least one
            // capture device is present.
            CameraDevices = new DsCamera.Capture();
            EnableCamera = CameraDevices.CapturedCameras.Count > 0;  
            // the program should start with the welcome stage
            Stage = AppStages.Welcome; 
        }

        /// <summary>
        /// Runs on the finalizer thread and releases only the stream held at that moment.
        /// </summary>
        ~AppControls()
        {
            if (null != this._enhancedImageStream)
            {
                this._enhancedImageStream.Dispose();
                this._enhancedImageStream.Close();
                this._enhancedImageStream = null;
            }
        }

        #region Public properties and methods

        public double BorderWidth
        {
             get
             {
                 return _borderWidth;
             }
             set
             {
                 _borderWidth = value;
             }
        }  

        public double BorderHeight
        {
            get
            {
                return _borderHeight;
            }
            set
            {
                _borderHeight = value;
            }
        }

        /// <summary>
        /// Multiplier for a single zoom step; it starts at 1.5, so zoom in goes 1 → 1.5 → 2.25 and
        /// zoom out divides by the same amount.
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                return _zoomFactor;
            }
            set
            {
                _zoomFactor = value;
            }
        }

        /// <summary>
        /// The image shown as the original; file loading and PhotoOkCmd set it to the same object
        /// as EditImageSource.
        /// </summary>
        public ImageSource OriginalImageSource
        {
            get
            {
                return _originalImageSource;
            }
            set
            {
                SetProperty(ref _originalImageSource, value, "OriginalImageSource");
            }
        }

        public ImageSource EditImageSource
        {
            get
            {
                return _editImageSource;
            }
            set
            {
                SetProperty(ref _editImageSource, value, "EditImageSource");
            }
        }

        /// <summary>
        /// Built by UpdateEnhancedImage from _enhancedImageStream. BackCmd and RefreshCameraList
        /// treat null as "no document yet" and fall back to PlaceHolder instead of PreView.
        /// </summary>
        public ImageSource EnhancedImageSource
        {
            get
            {
                return _enhancedImageSource;
            }
            set
            {
                SetProperty(ref _enhancedImageSource, value, "EnhancedImageSource");
            }
        }

        /// <summary>
        /// Filled from the enhanced frame's DpiX, with 96 used when the frame reports zero or less
        /// or cannot be decoded.
        /// </summary>
        public double EnhancedImageDpi
        {
            get
            {
                return _enhancedImageDpi;
            }
            set
            {
                _enhancedImageDpi = value;
            }
        }

        /// <summary>
        /// Used as the scale 96 / EditImageDpi between detected pixel corners and on-screen
        /// margins, so it must be set before DetectQuadrilateral runs. For example, 300 dpi gives
        /// 0.32, and pixel 1000 becomes margin 320.
        /// </summary>
        public double EditImageDpi
        {
           get
           {
               return _editImageDpi;
           }
           set
           {
               _editImageDpi = value;
           }
        }

        /// <summary>
        /// WPF frame width in device-independent units; for camera photos it is the chosen capture
        /// width, and it is 0 when decoding fails.
        /// </summary>
        public double EnhancedImageWidth
        {
            get
            {
                return _enhancedImageWidth;
            }
            set
            {
                _enhancedImageWidth = value;
            }
        }

        public double EditImageWidth
        {
            get
            {
                return _editImageWidth;
            }
            set
            {
                _editImageWidth = value;
            }
        }

        public double EnhancedImageHeight
        {
            get
            {
                return _enhancedImageHeight;
            }
            set
            {
                _enhancedImageHeight = value;
            }
        }

        public double EditImageHeight
        {
            get
            {
                return _editImageHeight;
            }
            set
            {
                _editImageHeight = value;
            }
        }

        /// <summary>
        /// Defaults to Landscape as the first enum member; it is read only when Stage is assigned,
        /// to decide ShowZoom in PreView and Share.
        /// </summary>
        public ScreenOrientationModes ScreenMode
        {
            get
            {
                return _screenMode;
            }
            set
            {
                _screenMode = value;
            }
        }

        /// <summary>
        /// The Original*Edge values are the four sides of the detected quadrilateral, taken from
        /// _quadrilateral corners by UpdateOriginalImageEdges; each side runs from one corner (X1,
        /// Y1) to the next (X2, Y2).
        /// </summary>
        public double OriginalLeftEdgeX1
        {
            get
            {
                return _originalLeftEdgeX1;
            }
            set
            {
                SetProperty(ref _originalLeftEdgeX1, value, "OriginalLeftEdgeX1");
            }
        }

        public double OriginalLeftEdgeX2
        {
            get
            {
                return _originalLeftEdgeX2;
            }
            set
            {
                SetProperty(ref _originalLeftEdgeX2, value, "OriginalLeftEdgeX2");
            }
        }

        public double OriginalLeftEdgeY1
        {
            get
            {
                return _originalLeftEdgeY1;
            }
            set
            {
                SetProperty(ref _originalLeftEdgeY1, value, "OriginalLeftEdgeY1");
            }
        }

        public double OriginalLeftEdgeY2
        {
            get
            {
                return _originalLeftEdgeY2;
            }
            set
            {
                SetProperty(ref _originalLeftEdgeY2, value, "OriginalLeftEdgeY2");
            }
        }

        public double OriginalTopEdgeX1
        {
            get
            {
                return _originalTopEdgeX1;
            }
            set
            {
                SetProperty(ref _originalTopEdgeX1, value, "OriginalTopEdgeX1");
            }
        }

        public double OriginalTopEdgeX2
        {
            get
            {
                return _originalTopEdgeX2;
            }
            set
            {
                SetProperty(ref _originalTopEdgeX2, value, "OriginalTopEdgeX2");
            }
        }

        public double OriginalTopEdgeY1
        {
            get
            {
                return _originalTopEdgeY1;
            }
            set
            {
                SetProperty(ref _originalTopEdgeY1, value, "OriginalTopEdgeY1");
            }
        }

        public double OriginalTopEdgeY2
        {
            get
            {
                return _originalTopEdgeY2;
            }
            set
            {
                SetProperty(ref _originalTopEdgeY2, value, "OriginalTopEdgeY2");
            }
        }

        public double OriginalRightEdgeX1
        {
            get
            {
                return _originalRightEdgeX1;
            }
            set
            {
                SetProperty(ref _originalRightEdgeX1, value, "OriginalRightEdgeX1");
            }
        }

        public double OriginalRightEdgeX2
        {
            get
            {
                return _originalRightEdgeX2;
            }
            set
            {
                SetProperty(ref _originalRightEdgeX2, value, "OriginalRightEdgeX2");
            }
        }

        public double OriginalRightEdgeY1
        {
            get
            {
                return _originalRightEdgeY1;
            }
            set
            {
                SetProperty(ref _originalRightEdgeY1, value, "OriginalRightEdgeY1");
            }
        }

        public double OriginalRightEdgeY2
        {
            get
            {
                return _originalRightEdgeY2;
            }
            set
            {
                SetProperty(ref _originalRightEdgeY2, value, "OriginalRightEdgeY2");
            }
        }

        public double OriginalBottomEdgeX1
        {
            get
            {
                return _originalBottomEdgeX1;
            }
            set
            {
                SetProperty(ref _originalBottomEdgeX1, value, "OriginalBottomEdgeX1");
            }
        }

        public double OriginalBottomEdgeX2
        {
            get
            {
                return _originalBottomEdgeX2;
            }
            set
            {
                SetProperty(ref _originalBottomEdgeX2, value, "OriginalBottomEdgeX2");
            }
        }

        public double OriginalBottomEdgeY1
        {
            get
            {
                return _originalBottomEdgeY1;
            }
            set
            {
                SetProperty(ref _originalBottomEdgeY1, value, "OriginalBottomEdgeY1");
            }
        }

        public double OriginalBottomEdgeY2
        {
            get
            {
                return _originalBottomEdgeY2;
            }
            set
            {
                SetProperty(ref _originalBottomEdgeY2, value, "OriginalBottomEdgeY2");
            }
        }

        /// <summary>
        /// Holds 0, 90, 180 or 270 degrees clockwise; RotateImagePerUserAction turns it into a GDI+
        /// rotation when the image is saved, printed to file or emailed, and LoadImageCmd sets it
        /// back to 0.
        /// </summary>
        public int RotationAngle
        {
            get
            {
                return _rotationAngle;
            }
            set
            {
                SetProperty(ref _rotationAngle, value, null);
            }
        }

        /// <summary>
        /// Set Visible by the Edit stage and by UpdateOriginalImageEdges, and Hidden by
        /// CancelPageLiftCmd; the stage baseline never resets it.
        /// </summary>
        public Visibility ShowEdges
        {
            get
            {
                return this._showEdges;
            }
            set
            {
                SetProperty(ref _showEdges, value, "ShowEdges");
            }
        }

        /// <summary>
        /// The LeftEdge through BottomEdge values are the editable quadrilateral's sides in screen
        /// units, copied from the four corner margins by AdjustEdges, so they follow the corners
        /// only when AdjustEdges is called.
        /// </summary>
        public double LeftEdgeX1
        {
            get
            {
                return this._leftEdgeX1;
            }
            set
            {
                SetProperty(ref _leftEdgeX1, value, "LeftEdgeX1");
            }
        }

        public double LeftEdgeX2
        {
            get
            {
                return this._leftEdgeX2;
            }
            set
            {
                SetProperty(ref _leftEdgeX2, value, "LeftEdgeX2");
            }
        }

        public double LeftEdgeY1
        {
            get
            {
                return this._leftEdgeY1;
            }
            set
            {
                SetProperty(ref _leftEdgeY1, value, "LeftEdgeY1");
            }
        }

        public double LeftEdgeY2
        {
            get
            {
                return this._leftEdgeY2;
            }
            set
            {
                SetProperty(ref _leftEdgeY2, value, "LeftEdgeY2");
            }
        }

        public double TopEdgeX1
        {
            get
            {
                return this._topEdgeX1;
            }
            set
            {
                SetProperty(ref _topEdgeX1, value, "TopEdgeX1");
            }
        }

        public double TopEdgeX2
        {
            get
            {
                return this._topEdgeX2;
            }
            set
            {
                SetProperty(ref _topEdgeX2, value, "TopEdgeX2");
            }
        }

        public double TopEdgeY1
        {
            get
            {
                return this._topEdgeY1;
            }
            set
            {
                SetProperty(ref _topEdgeY1, value, "TopEdgeY1");
            }
        }

        public double TopEdgeY2
        {
            get
            {
                return this._topEdgeY2;
            }
            set
            {
                SetProperty(ref _topEdgeY2, value, "TopEdgeY2");
            }
        }

        public double RightEdgeX1
        {
            get
            {
                return this._rightEdgeX1;
            }
            set
            {
                SetProperty(ref _rightEdgeX1, value, "RightEdgeX1");
            }
        }

        public double RightEdgeX2
        {
            get
            {
                return this._rightEdgeX2;
            }
            set
            {
                SetProperty(ref _rightEdgeX2, value, "RightEdgeX2");
            }
        }

        public double RightEdgeY1
        {
            get
            {
                return this._rightEdgeY1;
            }
            set
            {
                SetProperty(ref _rightEdgeY1, value, "RightEdgeY1");
            }
        }

        public double RightEdgeY2
        {
            get
            {
                return this._rightEdgeY2;
            }
            set
            {
                SetProperty(ref _rightEdgeY2, value, "RightEdgeY2");
            }
        }

        public double BottomEdgeX1
        {
           get
           {
               return this._bottomEdgeX1;
           }
           set
           {
               SetProperty(ref _bottomEdgeX1, value, "BottomEdgeX1");
           }
        }

        public double BottomEdgeX2
        {
            get
            {
                return this._bottomEdgeX2;
            }
            set
            {
                SetProperty(ref _bottomEdgeX2, value, "BottomEdgeX2");
            }
        }

        public double BottomEdgeY1
        {
            get
            {
                return this._bottomEdgeY1;
            }
            set
            {
                SetProperty(ref _bottomEdgeY1, value, "BottomEdgeY1");
            }
        }

        public double BottomEdgeY2
        {
            get
            {
                return this._bottomEdgeY2;
            }
            set
            {
                SetProperty(ref _bottomEdgeY2, value, "BottomEdgeY2");
            }
        }

        /// <summary>
        /// Stroke width for the edges; it starts at 10 and is replaced by UpdateOriginalImageEdges
        /// with a value derived from the enhanced image size.
        /// </summary>
        public double EdgeThickness
        {
            get
            {
                return this._edgeThickness;
            }
            set
            {
                SetProperty(ref _edgeThickness, value, "EdgeThickness");
            }
        }

        /// <summary>
        /// Only Left and Top are used: they hold the corner's X and Y in device-independent units;
        /// Right and Bottom are always written as 0.
        /// </summary>
        public Thickness UpperLeftCornerMargin
        {
            get
            {
                return this._upperLeftCornerMargin;
            }
            set
            {
                SetProperty(ref _upperLeftCornerMargin, value, "UpperLeftCornerMargin");
            }
        }

        public Thickness UpperRightCornerMargin
        {
            get
            {
                return this._upperRightCornerMargin;
            }
            set
            {
                SetProperty(ref _upperRightCornerMargin, value, "UpperRightCornerMargin");
            }
        }

        public Thickness LowerLeftCornerMargin
        {
            get
            {
                return this._lowerLeftCornerMargin;
            }
            set
            {
                SetProperty(ref _lowerLeftCornerMargin, value, "LowerLeftCornerMargin");
            }
        }

        public Thickness LowerRightCornerMargin
        {
            get
            {
                return this._lowerRightCornerMargin;
            }
            set
            {
                SetProperty(ref _lowerRightCornerMargin, value, "LowerRightCornerMargin");
            }
        }

        /// <summary>
        /// Set by CheckQuadrilateral to purple for a usable quadrilateral and to red otherwise; the
        /// initial field value matches the purple.
        /// </summary>
        public SolidColorBrush FillColor
        {
            get
            {
                return this._fillColor;
            }
            set
            {
                SetProperty(ref _fillColor, value, "FillColor");
            }
        }

        public Visibility ShowTitle
        {
            get
            {
                return this._showTitle;
            }
            set
            {
                SetProperty(ref _showTitle, value, "ShowTitle");
            }
        }

        public Visibility ShowOriginal
        {
            get
            {
                return this._showOriginal;
            }
            set
            {
                SetProperty(ref _showOriginal, value, "ShowOriginal");
            }
        }

        public Visibility ShowWelcome
        {
            get
            {
                return this._showWelcome;
            }
            set
            {
                SetProperty(ref _showWelcome, value, "ShowWelcome");
            }
        }

        public Visibility ShowImageContent
        {
            get
            {
                return this._showImageContent;
            }
            set
            {
                SetProperty(ref _showImageContent, value, "ShowImageContent");
            }
        }

        public Visibility ShowPlaceHolder
        {
            get
            {
                return this._showPlaceHolder;
            }
            set
            {
                SetProperty(ref _showPlaceHolder, value, "ShowPlaceHolder");
            }
        }

        public Visibility ShowPreView
        {
            get
            {
                return this._showPreView;
            }
            set
            {
                SetProperty(ref _showPreView, value, "ShowPreView");
            }
        }
        
        public Visibility ShowCamera
        {
            get
            {
                return this._showCamera;
            }
            set
            {
                SetProperty(ref _showCamera, value, "ShowCamera");
            }
        }

        public Visibility ShowZoom
        {
            get
            {
                return this._showZoom;
            }
            set
            {
                SetProperty(ref _showZoom, value, "ShowZoom");
            }
        }

        public Visibility ShowTakePhoto
        {
            get
            {
                return this._showTakePhoto;
            }
            set
            {
                SetProperty(ref _showTakePhoto, value, "ShowTakePhoto");
            }
        }

        /// <summary>
        /// True only when the latest camera enumeration found at least one device;
        /// CameraButtonEnableDisable and the camera commands recompute it.
        /// </summary>
        public Boolean EnableCamera
        {
            get
            {
                return this._enableCamera;
            }
            set
            {
                SetProperty(ref _enableCamera, value, "EnableCamera");
            }
        }

        public Visibility ShowLoadImage
        {
            get
            {
                return this._showLoadImage;
            }
            set
            {
                SetProperty(ref _showLoadImage, value, "ShowLoadImage");
            }
        }

        public Visibility ShowEdit
        {
            get
            {
                return this._showEdit;
            }
            set
            {
                SetProperty(ref _showEdit, value, "ShowEdit");
            }
        }

        /// <summary>
        /// Set by CheckQuadrilateral from IsGoodQuadrilateral, so it reflects the corners only as
        /// of the last check.
        /// </summary>
        public Boolean EnablePageLift
        {
            get
            {
                return this._enablePageLift;
            }
            set
            {
                SetProperty(ref _enablePageLift, value, "EnablePageLift");
            }
        }

        public Visibility ShowBackButton
        {
            get
            {
                return this._showBackButton;
            }
            set
            {
                SetProperty(ref _showBackButton, value, "ShowBackButton");
            }
        }

        public Visibility ShowShare
        {
            get
            {
                return this._showShare;
            }
            set
            {
                SetProperty(ref _showShare, value, "ShowShare");
            }
        }

        public Visibility ShowCameraPreview
        {
            get
            {
                return this._showCameraPreview;
            }
            set
            {
                SetProperty(ref _showCameraPreview, value, "ShowCameraPreview");
            }
        }

        public Visibility ShowCameraConfirm
        {
            get
            {
                return this._showCameraConfirm;
            }
            set
            {
                SetProperty(ref _showCameraConfirm, value, "ShowCameraConfirm");
            }
        }
  
        /// <summary>
        /// Every assignment runs this whole block, even for the stage already set. It first resets
        /// a shared baseline of flags, then each case overrides what differs. ShowWelcome,
        /// ShowPlaceHolder, ShowEdit, ShowTitle and ShowEdges are outside the baseline, so each
        /// keeps its previous value unless the case sets it.
        /// </summary>
        public AppStages Stage
        {
            get
            {
                return _stage;
            }
            set
            {
                // SetProperty stores the new stage first because the switch below reads Stage back
                // rather than value.
                SetProperty(ref _stage, value, "Stage");
                ShowBackButton = Visibility.Hidden;
                ShowOriginal = Visibility.Visible; 
                ShowPreView = ShowZoom = ShowTakePhoto = ShowLoadImage = Visibility.Collapsed;
                ShowImageContent = Visibility.Visible; 
                ShowCameraConfirm = ShowCameraPreview = ShowCamera = ShowShare = Visibility.Collapsed;

                switch (Stage)
                {
                    // Welcome is the only stage that collapses both the original image and the
                    // image content area while showing the welcome panel.
                    case AppStages.Welcome:
                        ShowOriginal = Visibility.Collapsed; 
                        ShowImageContent = Visibility.Collapsed; 
                        ShowWelcome = Visibility.Visible;
                        break;

                    // PlaceHolder leaves ShowTitle and ShowEdges as they were, so edges stay
                    // visible after a cancel unless something else hid them.
                    case AppStages.PlaceHolder:
                        ShowWelcome = ShowEdit = ShowZoom = ShowPreView = ShowCamera = Visibility.Collapsed;
                        ShowPlaceHolder = ShowTakePhoto = ShowLoadImage = Visibility.Visible;
                        break;

                    case AppStages.PreView:
                        ShowWelcome = ShowPlaceHolder = ShowEdit = ShowCamera = Visibility.Collapsed;
                        ShowPreView = ShowLoadImage = ShowTakePhoto = ShowTitle = ShowOriginal = Visibility.Visible; 
                        // ShowZoom is fixed here from ScreenMode at the moment of assignment;
                        // changing ScreenMode later has no effect until Stage is assigned again.
                        ShowZoom = (ScreenMode == ScreenOrientationModes.Landscape ? Visibility.Visible : Visibility.Collapsed);
                        break;
                       
                    // Edit does not touch ShowPlaceHolder, ShowPreView or the load and photo
                    // buttons beyond the baseline, so ShowPlaceHolder keeps whatever value the
                    // previous stage left.
                    case AppStages.Edit:
                        ShowWelcome = ShowTitle = ShowOriginal = Visibility.Collapsed;
                        ShowEdit = ShowEdges = ShowBackButton = ShowZoom = Visibility.Visible;
                        break;

                    case AppStages.Share:
                        ShowWelcome = ShowPlaceHolder = ShowEdit = Visibility.Collapsed;
                        ShowPreView = ShowLoadImage = ShowTakePhoto = ShowTitle = ShowOriginal = ShowShare = Visibility.Visible; 
                        ShowZoom = (ScreenMode == ScreenOrientationModes.Landscape ? Visibility.Visible : Visibility.Collapsed);
                        break;
                   
                    // TakePhoto collapses ShowImageContent and ShowOriginal, which only Welcome
                    // otherwise does, and shows the back button so BackCmd can close the camera.
                    case AppStages.TakePhoto:
                        ShowWelcome = ShowPlaceHolder = ShowEdit = ShowZoom = ShowImageContent = ShowOriginal = ShowShare = Visibility.Collapsed;
                        ShowTitle =  ShowCamera = ShowCameraPreview = ShowBackButton = Visibility.Visible;
                        break;
                }  
            }
        }
        #endregion

        #region Rotation
        // Rotate counter-clockwise command
        public ICommand RotateCounterClockwise
        {
            get
            {
                return this._rotateCounterClockwise;
            }
        }

        /// <summary>
        /// Cycles 0 → 270 → 180 → 90 → 0. Starting from 0, 90, 180 or 270, the angle stays among the
        /// four values RotateImagePerUserAction handles.
        /// </summary>
        private void RotateCounterClockwiseCmd()
        {
            // update rotation angle according to current rotation angle value
            RotationAngle = RotationAngle != 0 ? RotationAngle - 90 : 270;

            // Every command ends by rebuilding the camera list, so EnableCamera tracks devices
            // plugged in or removed since the last action.
            CameraButtonEnableDisable(); 
        }

        // Clockwise command
        public ICommand RotateClockwise
        {
            get
            {
                return this._rotateClockwise;
            }
        }

        /// <summary>
        /// Cycles 0 → 90 → 180 → 270 → 0, the reverse of the counter-clockwise command; 270 wraps
        /// to 0 instead of growing to 360.
        /// </summary>
        private void RotateClockwiseCmd()
        {
            // update rotation angle according to current rotation angle value
            RotationAngle = RotationAngle != 270 ? RotationAngle + 90 : 0;

            CameraButtonEnableDisable(); 
        }
        #endregion
        #region Zoom
        /// <summary>
        /// Uniform fits the enhanced image to its box and None shows it at natural size; the zoom
        /// commands switch between them together with ScaleEnhancedImage.
        /// </summary>
        public Stretch StretchEnhancedImage
        {
            get
            {
                return _stretchEnhancedImage; 
            }
            set
            {
                SetProperty(ref _stretchEnhancedImage, value, "StretchEnhancedImage");
            }
        }

        public Stretch StretchEditImage
        {
            get
            {
                return _stretchEditImage;
            }
            set
            {
                SetProperty(ref _stretchEditImage, value, "StretchEditImage");
            }
        }
        
        /// <summary>
        /// Multiplier applied on top of the stretch; fit-to-screen sets it to min(border / size)
        /// and the zoom commands multiply or divide it by ZoomFactor.
        /// </summary>
        public double ScaleEditImage
        {
            get
            {
                return this._scaleEditImage;
            }
            set
            {
                SetProperty(ref _scaleEditImage, value, "ScaleEditImage");
            }
        }

        public double ScaleEnhancedImage
        {
            get
            {
                return this._scaleEnhancedImage;
            }
            set
            {
                SetProperty(ref _scaleEnhancedImage, value, "ScaleEnhancedImage");
            }
        }

        // Zoom in command
        public ICommand ZoomInImage
        {
            get
            {
                return _zoomInImage;
            }
        }

        /// <summary>
        /// Each step multiplies the scale by ZoomFactor: 1 → 1.5 → 2.25. PreView and Share, which
        /// show the enhanced image, zoom it; every other stage changes the edit image. Stretch
        /// returns to Uniform in case ActualSize had set None.
        /// </summary>
        private void ZoomInImageCmd()
        {
            // PreView and Share display the enhanced image, so the stage decides which of the two
            // scales is changed.
            if (Stage == AppStages.PreView || Stage == AppStages.Share)
            {
                this.StretchEnhancedImage = Stretch.Uniform;
                this.ScaleEnhancedImage *= this.ZoomFactor;
            }
            else
            {
                this.StretchEditImage = Stretch.Uniform;
                this.ScaleEditImage *= this.ZoomFactor;
            }

            CameraButtonEnableDisable();
        }

        /// <summary>
        /// Disposes the existing capture object before creating a new one, so there is at most one
        /// enumeration alive. The new object's camera count then sets EnableCamera.
        /// </summary>
        private void CameraButtonEnableDisable()
        {
            // refresh the camera list
            if (CameraDevices != null)
            {
                CameraDevices.Dispose();
            }
            CameraDevices = new DsCamera.Capture();

            // after initialized enable or disable 
            EnableCamera = CameraDevices.CapturedCameras.Count > 0;
        }

        // Zoom out command
        public ICommand ZoomOutImage
        {
            get
            {
                return _zoomOutImage; 
            }
        }

        /// <summary>
        /// In PreView and Share the enhanced image shrinks with no lower limit. The edit image
        /// steps down only while its scale is above the fit-to-screen scale; otherwise the command
        /// just restores Uniform stretch.
        /// </summary>
        private void ZoomOutImageCmd()
        {
            // No lower bound here, so repeated zoom out keeps dividing: 1 → 0.667 → 0.444 and so
            // on.
            if (Stage == AppStages.PreView || Stage == AppStages.Share)
            {
                this.StretchEnhancedImage = Stretch.Uniform;
                this.ScaleEnhancedImage /= this.ZoomFactor; 
            }
            else
            {
                // verify the scale factors before change every time
                double scaleX = this.BorderWidth / this.EditImageWidth;
                double scaleY = this.BorderHeight / this.EditImageHeight;

                // we must verify our zoom out when reach image fit to screen
                // in other to avoid zoom out to small images
                // under this conditions clicking the command just show the 
                // image fit to screen again 
                if (Math.Round(this.ScaleEditImage, 6) > Math.Round(Math.Min(scaleX, scaleY), 6))
                {
                    // The check is made before the step, so a step can still go below fit. With a
                    // fit scale of 0.5, a scale of 0.6 becomes 0.4, and the next press then does
                    // nothing. Rounding to six decimals makes values that differ only by
                    // floating-point noise count as equal.
                    this.ScaleEditImage /= this.ZoomFactor; 
                }

                this.StretchEditImage = Stretch.Uniform;
            }

            CameraButtonEnableDisable(); 
        }

        // Fit to screen command.
        public ICommand FitToScreenImage
        {
            get
            {
                return _fitToScreenImage;
            }
        }

        /// <summary>
        /// Recomputes the scale from the current border and image sizes each time, because loading
        /// or capturing a new image changes them.
        /// </summary>
        private void FitToScreenImageCmd()
        {
            double scaleX = 1.0;
            double scaleY = 1.0;

            if (Stage == AppStages.PreView || Stage == AppStages.Share)
            {
                // we must calculate the scale factor every time becasue
                // fit to screen does not depend always of same width and height 
                scaleX = this.BorderWidth / this.EnhancedImageWidth;
                scaleY = this.BorderHeight / this.EnhancedImageHeight;

                // The smaller ratio makes the whole image fit. With a border of 800 × 600 and an
                // image of 1600 × 900, the ratios are 0.5 and 0.667, so the scale becomes 0.5.
                this.ScaleEnhancedImage = Math.Min(scaleX, scaleY);
                this.StretchEnhancedImage = Stretch.Uniform;
            }
            else
            {
                // we must calculate the scale factor every time becasue
                // fit to screen does not depend always of same width and height
                scaleX = this.BorderWidth / this.EditImageWidth;
                scaleY = this.BorderHeight / this.EditImageHeight;

                this.ScaleEditImage = Math.Min(scaleX, scaleY);
                this.StretchEditImage = Stretch.Uniform;
            }

            CameraButtonEnableDisable();
        }

        // Actual size command.
        public ICommand ActualSizeImage
        {
            get
            {
                return _actualSizeImage;
            }
        }

        /// <summary>
        /// Scale 1 with Stretch.None shows the image at its own size, ignoring the box; the zoom
        /// commands set Uniform again afterwards.
        /// </summary>
        private void ActualSizeImageCmd()
        {
            if (Stage == AppStages.PreView || Stage == AppStages.Share)
            {
                // set the normal scale to actual image size
                this.ScaleEnhancedImage = 1.0;
                this.StretchEnhancedImage = Stretch.None;
            }
            else
            {
                this.ScaleEditImage = 1.0;
                this.StretchEditImage = Stretch.None;
            }

            CameraButtonEnableDisable(); 
        }
        #endregion
        #region Move

        // back bottom command
        public ICommand Back
        {
            get
            {
                return _back;
            }
        }

        /// <summary>
        /// Leaves Edit or TakePhoto and returns to PreView if an enhanced image exists, otherwise
        /// to PlaceHolder.
        /// </summary>
        private void BackCmd()
        {
            // we should set the images and corners to original position
            // if we are in edit stage
            if (Stage == AppStages.Edit)
            {
                // Leaving Edit through Back discards any corner drags by restoring the margins
                // saved in EditImageCmd, then redraws the edges from them.
                UpperLeftCornerMargin = _tempUpperLeftCornerMargin;
                UpperRightCornerMargin = _tempUpperRightCornerMargin;
                LowerLeftCornerMargin = _tempLowerLeftCornerMargin;
                LowerRightCornerMargin = _tempLowerRightCornerMargin;
                AdjustEdges(); 
            }
                // in take photo stage we should close the camera 
            else if (Stage == AppStages.TakePhoto && CameraDevices != null)
            {
                // Shrinking the video window to zero size hides the live preview before the
                // capture object is disposed; CameraButtonEnableDisable below then creates a fresh
                // list.
                CameraDevices.ConfigVideoWindow(CameraDevices.HostWindow, 0, 0, 0, 0);
                CameraDevices.Dispose();
            }

            Stage = (EnhancedImageSource != null) ? AppStages.PreView : AppStages.PlaceHolder;

            CameraButtonEnableDisable(); 
        }
        #endregion

        #region Edit commands
        public ICommand EditImage
        {
            get { return this._editImage; }
        }

        /// <summary>
        /// Stage must be Edit before fit-to-screen runs, so that the edit image is the one scaled
        /// rather than the enhanced image.
        /// </summary>
        private void EditImageCmd()
        {
            Stage = AppStages.Edit;

            FitToScreenImage.Execute(null); 

            // These saved margins are what BackCmd and ResetEditCmd restore, so they must be
            // captured on entering Edit and before any drag.
            _tempUpperLeftCornerMargin = UpperLeftCornerMargin;
            _tempUpperRightCornerMargin = UpperRightCornerMargin;
            _tempLowerLeftCornerMargin = LowerLeftCornerMargin;
            _tempLowerRightCornerMargin = LowerRightCornerMargin;

            CameraButtonEnableDisable(); 
        }
        #endregion

        #region Load Command
        public ICommand LoadImage
        {
            get
            {
                return _loadImage;
            }
        }

        /// <summary>
        /// Load an image from a file dialog
        /// </summary>
        public void LoadImageCmd()
        {
            OpenFileDialog fd = new OpenFileDialog();

            fd.Filter = "JPEG|*.jpg|" +
                        "PNG|*.png|" +
                        "GIF|*.gif";

            // ShowDialog returns a nullable bool, so only an explicit true proceeds; cancel and
            // close both fall to the else branch.
            if (true == fd.ShowDialog())
            {
                // The original and edit images show the file directly, while detection below works
                // on a JPEG re-encoding of it.
                UpdateOriginalImage(fd.FileName);

                // Properties are read before detection because AdjustCorners, run inside
                // DetectQuadrilateral, scales corners by EditImageDpi.
                using (FileStream originalImage = new FileStream(fd.FileName, FileMode.Open, FileAccess.Read))
                {
                    GetOriginalImageProperties(originalImage);
                }
                
                // Re-encoding the loaded file to JPEG in memory means PNG and GIF inputs reach the
                // detector in the same format as camera snapshots.
                using (Bitmap originalBitmap = new Bitmap(fd.FileName))
                {
                    // create the stream to save the image
                    using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
                    { 
                        // Save leaves the stream positioned at its end; DetectQuadrilateral
                        // rewinds it before reading.
                        originalBitmap.Save(outStream, ImageFormat.Jpeg);
                        DetectQuadrilateral(outStream);
                    }
                }

                // Enhancement uses the quadrilateral just detected and the proxy created during
                // detection, so it must follow DetectQuadrilateral.
                EnhanceDocument();      

                // Stage is set before the fit-to-screen call. That command scales the enhanced
                // image only in the PreView and Share stages, and the edit image otherwise.
                this.Stage = AppStages.PreView; 

                // set the new image to fit to screen
                this.FitToScreenImage.Execute(null);
            }
            else 
            {
                // Cancelling from Welcome moves to PlaceHolder with empty images; cancelling from
                // any other stage leaves stage and images unchanged.
                if (AppStages.Welcome == Stage)
                {
                    EnhancedImageSource = null;
                    OriginalImageSource = null;
                    Stage = AppStages.PlaceHolder; 
                }
            }


            // after the image load process we should reset
            // (or keep initial value) our rotation angle
            RotationAngle = 0;

            CameraButtonEnableDisable(); 
        }

        /// <summary>
        ///  get the image properties
        /// </summary>
        /// <param name="inputStream"></param>
        private void GetOriginalImageProperties(Stream inputStream)
        {
            try
            {
                // Rewound in case the caller has already read or written the stream.
                inputStream.Position = 0;               
                BitmapFrame frame = BitmapFrame.Create(inputStream); 
                // default dpi  
                this.EditImageDpi = frame.DpiX <= 0 ? 96.0 : frame.DpiX;
                // BitmapFrame Width and Height are in device-independent units (pixels scaled by
                // 96 / DPI), not raw pixels.
                this.EditImageWidth = frame.Width;  
                this.EditImageHeight = frame.Height; 
            }
            catch
            {
                // On a decode failure the DPI falls back to 96 and the sizes to 0, so later
                // fit-to-screen math divides by zero.
                this.EditImageDpi = 96.0;
                this.EditImageWidth = EditImageHeight = 0.0; 
            }

            CameraButtonEnableDisable(); 
        }
        #endregion

        #region Save Image Command
        public ICommand SaveImage
        {
            get
            {
                return _saveImage;
            }
        }

        /// <summary>
        /// Save image
        /// </summary>
        public void SaveImageCmd()
        {
            // The default name has no extension; the selected filter supplies it, and the branches
            // below rely on that extension.
            SaveFileDialog sd = new SaveFileDialog();

            sd.FileName = "picture001-PageLift";    
            sd.Filter = "JPEG|*.jpg|PDF|*.pdf";
            if (true == sd.ShowDialog())
            {
                try
                {
                    // The saved output is always rebuilt from the enhanced stream with the current
                    // rotation applied, never taken from the displayed image.
                    System.IO.MemoryStream outStream = RotateImagePerUserAction();

                    string ext = System.IO.Path.GetExtension(sd.FileName); 

                    // Compared in lower case, so ".PDF" and ".JPG" match too; any other extension
                    // writes nothing and shows no message.
                    if (ext.ToLower() == ".pdf")
                    {
                        // save as pdf
                        var pdfWriter = new PDFWriter();
                        pdfWriter.StartFile(sd.FileName);
                        pdfWriter.InsertImage(outStream, PDFWriter.DataType.Color);
                        pdfWriter.EndFile();
                    }
                    else if (ext.ToLower() == ".jpg")
                    {
                        // save as jpeg
                        using (var outputStream = File.Create(sd.FileName))
                        {
                            // RotateImagePerUserAction leaves the stream at its end after Save, so
                            // it is rewound before copying.
                            outStream.Seek(0, SeekOrigin.Begin); 
                            outStream.CopyTo(outputStream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a decode, rotation or write error, is reported in a
                    // message box instead of ending the program.
                    MessageBox.Show(ex.Message, "IXVEVO PageLift"); 
                }
            }

            CameraButtonEnableDisable(); 
        }

        /// <summary>
        /// Returns a new JPEG stream of the enhanced image rotated by RotationAngle, positioned at
        /// its end; callers must rewind it before reading.
        /// </summary>
        private MemoryStream RotateImagePerUserAction()
        {
            System.Drawing.RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;

            // Angles other than the four listed keep RotateNoneFlipNone, which means no rotation.
            switch (RotationAngle)
            {
                case 0:
                    rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                    break;
                case 90:
                    rotateFlipType = RotateFlipType.Rotate90FlipNone;
                    break;
                case 180:
                    rotateFlipType = RotateFlipType.Rotate180FlipNone;
                    break;
                case 270:
                    rotateFlipType = RotateFlipType.Rotate270FlipNone;
                    break;
            }

            // rotate the image according to the current configuration
            System.IO.MemoryStream outStream = new System.IO.MemoryStream();
            // Decodes from the shared _enhancedImageStream, so an enhancement must have run before
            // any save, print to file or email.
            using (Bitmap CurrentImage = new Bitmap(this._enhancedImageStream))
            {
                CurrentImage.RotateFlip(rotateFlipType);
                CurrentImage.Save(outStream, ImageFormat.Jpeg);
            }

            return outStream; 
        }
        #endregion

        #region Share Image Command
        public ICommand ShareImage
        {
            get
            {
                return _shareImage;
            }
        }

        /// <summary>
        /// Only switches to the Share stage, which shows the share panel; printing and email are
        /// separate commands.
        /// </summary>
        public void ShareImageCmd()
        {
            Stage = AppStages.Share; 

            CameraButtonEnableDisable(); 
        }
        #endregion

        #region PrintImage Command
        public ICommand PrintImage
        {
            get
            {
                return _printImage;
            }
        }
        /// <summary>
        /// Prints the enhanced image as it is displayed, without RotationAngle applied; all errors,
        /// including a missing printer, end up in the catch.
        /// </summary>
        public void PrintImageCmd()
        {
            try
            {
                PrintDialog printDialog = new PrintDialog(); 
                printDialog.PageRangeSelection = PageRangeSelection.AllPages;
                printDialog.UserPageRangeEnabled = true;
                // Only an explicit true from the dialog prints; cancel skips straight to the
                // camera refresh.
                bool? dialogResult = printDialog.ShowDialog();

                // create images to print
                if(dialogResult == true)
                {
                          System.Windows.Controls.Image imageObj = new System.Windows.Controls.Image();
                          imageObj.Source = this.EnhancedImageSource;

                        PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);     
                        System.Windows.Size pageSize = new System.Windows.Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                        double scale = 0.0; 
                        // An image smaller than the imageable area in both directions prints at
                        // scale 1. Otherwise the smaller ratio fits it: an area of 816 × 1056 and
                        // an image of 1600 × 1200 give min(0.51, 0.88) = 0.51.
                        if (pageSize.Width > EnhancedImageWidth && pageSize.Height > EnhancedImageHeight)
                        {
                            scale = 1.0; 
                        }
                        else
                        {
                            scale = Math.Min(pageSize.Width / this.EnhancedImageWidth, pageSize.Height / this.EnhancedImageHeight); 
                        }

                        imageObj.Width = EnhancedImageWidth * scale - 96;
                        imageObj.Height = EnhancedImageHeight * scale - 96; 

                        // The Image is not part of any window, so Measure and Arrange must run to
                        // give it a size and position before PrintVisual can render it.
                        imageObj.Measure(pageSize);
                        System.Windows.Point imageableAreaPosition = new System.Windows.Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight);
                        imageObj.Arrange(new System.Windows.Rect(imageableAreaPosition, pageSize));
                     
                        printDialog.PrintVisual(imageObj, ""); 
            
                     
                     }

            }
            catch (Exception ex)
            {
                // Any failure, printer errors included, ends printing with a message to the user.
                MessageBox.Show(ex.Message, "PageLift");
            }

            CameraButtonEnableDisable(); 
        }
        #endregion

        #region Email Image Command
        public ICommand EmailImage
        {
            get
            {
                return _emailImage;
            }
        }

        /// <summary>
        /// Writes the rotated image to a temporary JPEG and starts PageLiftSendMail.exe from the
        /// application's folder. Any failure, such as a missing executable, is shown in a message.
        /// This method does not delete the temporary file.
        /// </summary>
        public void EmailImageCmd()
        {
            try
            {
                // The temporary JPEG carries the current rotation, because CreateShareFile goes
                // through RotateImagePerUserAction.
                string currentFileName = CreateShareFile(); 

                string appLocation = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PageLiftSendMail.exe";

                // Each argument is wrapped in double quotes, so a subject, body or temp path
                // containing spaces still arrives as a single argument.
                string arguments = string.Format(@"""{0}"" ""{1}"" ""{2}""", Resource.EmailSubject, Resource.EmailBody, currentFileName);
                System.Diagnostics.Process.Start(appLocation, arguments); 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PageLift");
            }
            
            CameraButtonEnableDisable(); 
        }

        /// <summary>
        /// A new GUID in each name keeps repeated shares from overwriting one another in the temp
        /// folder; it returns the full path written.
        /// </summary>
        private string CreateShareFile()
        {
            System.IO.MemoryStream outStream = RotateImagePerUserAction();

            // create a file to save it or share it by mail
            string currentFileName = System.IO.Path.GetTempPath() + "PageLift_" + Guid.NewGuid().ToString() + ".jpg";
            // The rotated stream is at its end after encoding, so it is rewound before being
            // copied into the file.
            using (var outputStream = File.OpenWrite(currentFileName))
            {
                outStream.Seek(0, SeekOrigin.Begin);
                outStream.CopyTo(outputStream);
            }

            return currentFileName; 
        }
#endregion

        #region Cancel Page Lift Command
        public ICommand CancelPageLift
        {
            get
            {
                return _cancelPageLift;
            }
        }

        /// <summary>
        /// Clears the displayed images and hides the edges; _quadrilateral and _enhancedImageStream
        /// are left as they are.
        /// </summary>
        public void CancelPageLiftCmd()
        {
            // we should reset all images and corners if we are coming from preview mode
            this.EnhancedImageSource = null;
            this.OriginalImageSource = null;
            ShowEdges = Visibility.Hidden; 
            
            Stage = AppStages.PlaceHolder;

            CameraButtonEnableDisable(); 
        }
        #endregion

        #region Page Lift Command
        public ICommand PageLift
        {
            get
            {
                return this._PageLift;
            }
        }

        /// <summary>
        /// The corners are converted back into image pixels first, so that EnhanceDocument works on
        /// the user's edit. Stage is then set before fit-to-screen so that the new enhanced image
        /// is the one scaled.
        /// </summary>
        public void PageLiftCmd()
        {
            // we must update the quadrilateral after user adjustments
            UpdateQuadrilateralAfterEdit();
            
            // lets try with the new quadrilateral values
            EnhanceDocument();

            // my job is done here (pass control to preview)
            Stage = AppStages.PreView;

           // set the new image to fit to screen
            FitToScreenImage.Execute(null); 

            CameraButtonEnableDisable();
        }
        #endregion

        #region Reset Edit Command
        public ICommand ResetEdit
        {
            get
            {
                return this._resetEdit;
            }
        }

        /// <summary>
        /// Returns the corners to where they were on entering Edit and re-checks them, so
        /// EnablePageLift and FillColor match the restored shape; the stage stays Edit.
        /// </summary>
        public void ResetEditCmd()
        {
            // restore the margins
            UpperLeftCornerMargin = _tempUpperLeftCornerMargin;
            UpperRightCornerMargin = _tempUpperRightCornerMargin;
            LowerLeftCornerMargin = _tempLowerLeftCornerMargin;
            LowerRightCornerMargin = _tempLowerRightCornerMargin;
            
            // lets refresh the edit position (back to the original position when the image come from camera or was load by user) 
            AdjustEdges();

            // Verify if the new position is good already to enhance 
            CheckQuadrilateral();
        }
        #endregion

        #region Take Photo command 
        public ICommand TakePhoto
        {
            get
            {
                return this._takePhoto;
            }
        }

        /// <summary>
        /// Re-enumerates cameras. With none found, it goes to PlaceHolder from Welcome and to
        /// PreView from every other stage, without checking whether an image is loaded.
        /// </summary>
        private void TakePhotoCmd()
        {
            // if a camera was disconnected or a filter was disconnected then we must refresh our camera list 
            if (CameraDevices != null)
            {
                CameraDevices.Dispose(); 
            }
            // reinit the camera list with each new command
            CameraDevices = new DsCamera.Capture();
            
            // if the device don't have camera we leave the camera stage
            if (CameraDevices.CapturedCameras.Count == 0)
            {
                if (CameraDevices != null)
                {
                    CameraDevices.Dispose();
                }
              Stage = this.Stage == AppStages.Welcome ? AppStages.PlaceHolder : AppStages.PreView;
                this.EnableCamera = false;
                return;
            }

            // Stage is set first so the camera panels are visible; CurrentCamera must be assigned
            // before FillResolutions, which queries that device.
            this.Stage = AppStages.TakePhoto;
            this.EnableResolutionSelection = true;
            this.CurrentResolutionIndex = 0;
            // select the first camera in the list
            this.CurrentCamera = CameraDevices.CapturedCameras[0];
            this.FillResolutions();
        }
        #endregion

        #region Change camera command
        public ICommand ChangeCamera
        {
            get
            {
                return this._changeCamera;
            }
        }

        /// <summary>
        /// Turns the live video off, then moves to the next camera if the current one is still
        /// attached; otherwise it rebuilds the list and selects its first camera.
        /// </summary>
        private void ChangeCameraCmd()
        {
            // disable capture to change camera
            CameraDevices.ConfigVideoWindow(CameraDevices.HostWindow, 0, 0, 0, 0);

            // Disabling the button while switching stops a second press from starting another
            // switch before this one completes.
            this.EnableChangeCamera = false; 

            // update camera information
            if (FindCamera(this.CurrentCamera))
            {
                // when the camera still exits we select the next camera in list
                CameraDevices.CurrentCameraIndex++;
                // The index wraps around: with three cameras, index 2 becomes 3, which exceeds 2,
                // so it resets to 0.
                if (CameraDevices.CurrentCameraIndex > CameraDevices.CapturedCameras.Count - 1)
                {
                    CameraDevices.CurrentCameraIndex = 0;
                }

                // select default resolution for a new camera
                this.CurrentResolutionIndex = 0;
    
                // update current camera
                this.CurrentCamera = this.CameraDevices.CapturedCameras[CameraDevices.CurrentCameraIndex];

                // update the resolution list according to my current camera
                FillResolutions(); 
            }
            else
            {
                RefreshCameraList();
                // so we put the fist camera in our list as current
            }

            this.EnableChangeCamera = true; 
        }

        public bool EnableChangeCamera
        {
            get
            {
                return this._enableChangeCamera;
            }
            set
            {
                SetProperty(ref _enableChangeCamera, value, "EnableChangeCamera");
            }
        }
        #endregion 

        #region Photo capture command  
        public ICommand SnapPhoto
        {
            get
            {
                return this._snapPhoto;
            }
        }
  
        /// <summary>
        /// Switches the panels to confirmation before capturing. If the camera has disappeared, no
        /// photo is taken and the list is rebuilt instead.
        /// </summary>
        private void SnapPhotoCmd()
        {
            // verify if the selected camera still connected
            if (FindCamera(this.CurrentCamera))
            {
                // change to confirmation stage
                this.ShowCameraPreview = Visibility.Collapsed; 
                // Resolution selection is locked while the snapshot awaits confirmation, because
                // PhotoOkCmd reads the chosen resolution for the image size.
                this.ShowCameraConfirm = Visibility.Visible;
                this.EnableResolutionSelection = false; 

                // take the picture; a failed capture is shown and the live preview comes back
                try
                {
                    this.SnapShot = CameraDevices.CaptureImage();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "PageLift");
                    RetakeCmd();
                }
            }
            else
            {
                // if the selected camera was disconnected we must refresh our camera list 
                RefreshCameraList();
            }
  
        }

        /// <summary>
        /// Rebuilds the camera list while in the camera stage. With no devices left it returns to
        /// PreView or PlaceHolder, depending on whether an enhanced image exists, and disables the
        /// camera button.
        /// </summary>
        public void RefreshCameraList()
        {
            // dispose camera
            CameraDevices.Dispose(); 

            // check for cameras
            CameraDevices = new DsCamera.Capture();

            // if the list is empty it means there is not camera in the device all
            // actions that could be did in this stage has to do with the previous image,
            // we should lead to place holder or preview
            if (CameraDevices.CapturedCameras.Count == 0)
            {
                if (CameraDevices != null)
                {
                    CameraDevices.Dispose();
                }
                // Unlike TakePhotoCmd, this fallback checks for an enhanced image, so it never
                // opens PreView without one.
                this.Stage = EnhancedImageSource == null ? AppStages.PlaceHolder : AppStages.PreView;
                this.EnableCamera = false;
                return;
            }

            this.EnableResolutionSelection = true;
            this.CurrentCamera = CameraDevices.CapturedCameras[0]; //select the first camera in the list
            this.FillResolutions(); 
        }
    
        /// <summary>
        /// The last captured frame; PhotoOkCmd uses it as both the original and the edit image and
        /// encodes it for detection.
        /// </summary>
        public BitmapSource SnapShot
        {
            get
            {
                return this._snapShot;
            }
            set
            {
                SetProperty(ref _snapShot, value, "SnapShot");
            }
        }

        
        public bool EnableResolutionSelection
        {
            get
            {
                return this._enableResolutionSelection;
            }
            set
            {
                SetProperty(ref _enableResolutionSelection, value, "EnableResolutionSelection");
            }
        }
        #endregion

        #region Accept photo command 
        // we consider caured image is our original image and our
        // edit image, in this command we process the new capture
        // and finish in a preview state 
        public ICommand PhotoOk
        {
            get
            {
                return this._photoOk;
            }
        }

        /// <summary>
        /// Turns a confirmed snapshot into the working document. The camera is released, the
        /// snapshot becomes the source images, sizes and DPI are fixed, and detection and
        /// enhancement run before the result is fitted to the screen.
        /// </summary>
        private void PhotoOkCmd()
        {
            if (CameraDevices != null)
            {
                // The video window is shrunk to nothing before disposal so the live preview
                // disappears at once.
                CameraDevices.ConfigVideoWindow(CameraDevices.HostWindow, 0, 0, 0, 0);
                CameraDevices.Dispose();
            }
            // Stage becomes PreView before fit-to-screen so that the enhanced image is the one
            // scaled.
            Stage = AppStages.PreView;  

            // get new original image from the snap shot
            OriginalImageSource = SnapShot; 
            EditImageSource = SnapShot; 

            // use the resolution in the resolution comb box, could be changed by user
            this.EnhancedImageWidth = this.EditImageWidth = this.Resolutions[CurrentResolutionIndex].Resolution.Width;
            // Uses the resolution picked in the list as both pixel size and device-independent
            // size; this matches only because DPI is fixed at 96 below. It requires a non-empty
            // Resolutions list.
            this.EnhancedImageHeight = this.EditImageHeight = this.Resolutions[CurrentResolutionIndex].Resolution.Height; 

            // dpi is 96 cause this is the value on screen  
            this.EditImageDpi = 96.0; 

            // create a jpegEncoded to send stream to PageLift and process
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            // The snapshot is encoded as JPEG, matching what LoadImageCmd gives the detector for
            // files.
            encoder.Frames.Add(BitmapFrame.Create(SnapShot));
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            // EditImageDpi is already 96 here, so AdjustCorners inside detection uses a factor of
            // 1 and pixel corners equal screen margins.
            DetectQuadrilateral(stream);
            EnhanceDocument();
            // Closed only after EnhanceDocument, because detection read the stream and the proxy
            // is used again during enhancement.
            stream.Close(); 
            FitToScreenImage.Execute(null);
      }
        #endregion

        #region Retake command 
        // go back to PretView stage and retake the photo
        public ICommand Retake
        {
            get
            {
                // show camera, capture photo again
                return this._retake;
            }
        }

        /// <summary>
        /// Brings back the live preview and unlocks resolution choice; SnapPhotoCmd also calls it
        /// when a capture fails.
        /// </summary>
        private void RetakeCmd()
        {
            // go back to snap stage 
            this.ShowCameraPreview = Visibility.Visible;
            this.ShowCameraConfirm = Visibility.Collapsed;
            this.EnableResolutionSelection = true; 
        }
        #endregion 

        #region Camera DataBase

        /// <summary>
        /// Replaced, not reused, by nearly every command, so a reference read from it can be
        /// disposed by the next command.
        /// </summary>
        public DsCamera.Capture CameraDevices
        {
            get
            {
                return this._cameraDevices;
            }
            set
            {
                this._cameraDevices = value;
            }
        }

        public DsDevice CurrentCamera
        {
            get
            {
                return this._currentCamera;
            }
            set
            {
                SetProperty(ref _currentCamera, value, "CurrentCamera");
            }
        }

        /// <summary>
        /// Swapped for a new collection by FillResolutions; PhotoOkCmd indexes it with
        /// CurrentResolutionIndex.
        /// </summary>
        public ObservableCollection<DsCamera.ResolutionStrings> Resolutions
        {
            get
            {
                return this._resolutions; 
            }
            set
            {
                SetProperty(ref _resolutions, value, "Resolutions");
            }
        }

        /// <summary>
        /// Reset to 0 whenever the camera or its resolution list changes, so it points at the first
        /// entry of the current list.
        /// </summary>
        public int CurrentResolutionIndex
        {
            get
            {
                return this._currentResolutionIndex; 
            }
            set
            {
                SetProperty(ref _currentResolutionIndex, value, "CurrentResolutionIndex"); 
            }
        }
    
        /// <summary>
        /// Verify that the selected camera is a valid camera
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public bool FindCamera(DsDevice dev)
        {
            // Re-enumerates devices before the search, so the result reflects cameras attached
            // right now, not at the last refresh.
            CameraDevices.GetCameraDevices();
            
            bool bRes = false;
            for (int i = 0; i < CameraDevices.CapturedCameras.Count; i++)
            {
                // Cameras are matched by display name, so two devices with the same name cannot be
                // told apart. dev must not be null.
                if (CameraDevices.CapturedCameras[i].Name == dev.Name)
                {
                    bRes = true;
                    break;
                }
            }

            return bRes;
        }

        /// <summary>
        /// CurrentCamera must already be set. The selected index returns to 0 even though callers
        /// also set it, so the first listed resolution is chosen.
        /// </summary>
        public void FillResolutions()
        {
            DsCamera.Resolutions res = new DsCamera.Resolutions();

            // Get list of high resolution pictures
            List<DsCamera.Resolutions.Resolution> resolutions = res.GetMaxBitDepthResolutions(CurrentCamera);

            // Store its String representations in the list
            ObservableCollection<DsCamera.ResolutionStrings> list = new ObservableCollection<DsCamera.ResolutionStrings>();

            // Each resolution is wrapped in a ResolutionStrings entry for display in the list.
            foreach (DsCamera.Resolutions.Resolution Resolution in resolutions)
            {
                list.Add(new DsCamera.ResolutionStrings(Resolution));
            }
            this.Resolutions = list;
            // setting the initial value default 
            this.CurrentResolutionIndex = 0;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Recomputes whether the corner margins form a usable quadrilateral and updates both
        /// EnablePageLift and FillColor from that single result.
        /// </summary>
        public void CheckQuadrilateral()
        {
            System.Windows.Media.Color firstColor = System.Windows.Media.Color.FromArgb(255, 130, 41, 128);
            System.Windows.Media.Color secondColor = System.Windows.Media.Color.FromArgb(255, 255, 0, 0);

            bool enablePageLift = IsGoodQuadrilateral();

            this.EnablePageLift = enablePageLift;

            SolidColorBrush newBrush = new SolidColorBrush(enablePageLift ? firstColor : secondColor);

            this.FillColor = newBrush;
        }

        /// <summary>
        /// Tests whether the two diagonals, upper-left to lower-right and upper-right to
        /// lower-left, cross within both segments, using only the margins' Left and Top as points.
        /// </summary>
        private bool IsGoodQuadrilateral()
        {
            bool good = true;
            double hitX, hitY; 
            double A1 = this._upperLeftCornerMargin.Left;
            double B1 = this._upperLeftCornerMargin.Top;

            double A2 = this._lowerRightCornerMargin.Left;
            double B2 = this._lowerRightCornerMargin.Top;

            double C1 = this._upperRightCornerMargin.Left;
            double D1 = this._upperRightCornerMargin.Top;

            double C2 = this._lowerLeftCornerMargin.Left;
            double D2 = this._lowerLeftCornerMargin.Top;
 
            // Direction vectors of the two diagonals: (a1, b1) from upper-left to lower-right and
            // (a2, b2) from upper-right to lower-left.
            double a1 = A2 - A1;
            double b1 = B2 - B1;

            double a2 = C2 - C1;
            double b2 = D2 - D1;

            // A zero determinant means the diagonals are parallel or collinear; in that case the
            // shape is accepted as good.
            if (((a2 * b1) - (b2 * a1)) == 0)
            {
                good = true;
            }
            else
            {
                // hitY is the crossing parameter along the second diagonal and hitX along the
                // first. For the square (0,0), (10,0), (0,10), (10,10), the determinant is −200
                // and both parameters come out as 0.5.
                hitY = ((a1*(D1-B1)+b1*(A1-C1))/((a2*b1)-(b2*a1))); 
                hitX = ((a2*(B1-D1)+b2*(C1-A1))/((b2*a1)-(a2*b1)));

                // Both parameters within 0 to 1 means the diagonals cross inside both segments; a
                // value outside that range turns the fill red.
                good = ((hitX >= 0) && (hitX <= 1) && (hitY >= 0) && (hitY <= 1));
            }

            return good; 
        }

        /// <summary>
        /// Sends a JPEG stream to a new DocEnhanceProxy, keeps the detected corners, and converts
        /// them into on-screen corner margins and edges.
        /// </summary>
        private void DetectQuadrilateral(Stream inputStream)
        {
            if (null != inputStream)
            {
                // Callers have just written the stream and left it at its end, so it is rewound
                // before detection reads it.
                inputStream.Position = 0;
                this._docEnhanceProxy = new DocEnhanceProxy();
                this._quadrilateral = this._docEnhanceProxy.DetectQuadrilateral(inputStream);

                // after detection we must update our image
                AdjustCorners();
                AdjustEdges();
            }
        }

        /// <summary>
        /// Produces a new enhanced image from _quadrilateral, publishes it, and records its size.
        /// It then overwrites the quadrilateral with the current margins and draws the
        /// original-image edges from those values.
        /// </summary>
        private void EnhanceDocument()
        {
            // create temporary enhanced image if it was no create yet 
            this._enhancedImageStream = new System.IO.MemoryStream();
            // Writes nothing when _quadrilateral is null, leaving the new stream empty.
            EnhanceDocument(this._enhancedImageStream);

            // after enhance we must provide an image we must update our image
            UpdateEnhancedImage(this._enhancedImageStream);

            // The enhanced size must be known before UpdateOriginalImageEdges, which derives the
            // edge thickness from it.
            GetEnhancedImageProperties(this._enhancedImageStream);

            // update quadrilater data with data introduce by user
            UpdateQuadrilateral();

            // update edges 
            UpdateOriginalImageEdges();
        }

        /// <summary>
        /// setting image properties
        /// </summary>
        /// <param name="inputStream"></param>
        private void GetEnhancedImageProperties(Stream inputStream)
        {
            // Reads DPI and size from the enhanced stream. Any decode failure gives 96 DPI and a
            // size of 0 × 0, which makes the edge thickness fall back to 16.
            try
            {
                inputStream.Position = 0; 
                BitmapFrame frame = BitmapFrame.Create(inputStream);
                // default dpi 
                this.EnhancedImageDpi = frame.DpiX <= 0 ? 96.0 : frame.DpiX;
                this.EnhancedImageWidth = frame.Width; 
                this.EnhancedImageHeight = frame.Height;
            }
            // set default values
            catch
            {
                this.EnhancedImageDpi = 96.0;
                this.EnhancedImageWidth = EnhancedImageHeight = 0.0; 
            }
        }

        /// <summary>
        /// Copies the corner margins into the quadrilateral without the DPI factor, truncating
        /// toward zero, so afterwards the quadrilateral holds screen units rather than pixels.
        /// </summary>
        private void UpdateQuadrilateral()
        {
            if (null != this._quadrilateral)
            {

                this._quadrilateral.UpperLeftCorner.x = (int)this.UpperLeftCornerMargin.Left;
                this._quadrilateral.UpperLeftCorner.y = (int)this.UpperLeftCornerMargin.Top;

                this._quadrilateral.UpperRightCorner.x = (int)this.UpperRightCornerMargin.Left;
                this._quadrilateral.UpperRightCorner.y = (int)this.UpperRightCornerMargin.Top;

                this._quadrilateral.LowerLeftCorner.x = (int)this.LowerLeftCornerMargin.Left;
                this._quadrilateral.LowerLeftCorner.y = (int)this.LowerLeftCornerMargin.Top;

                this._quadrilateral.LowerRightCorner.x = (int)this.LowerRightCornerMargin.Left;
                this._quadrilateral.LowerRightCorner.y = (int)this.LowerRightCornerMargin.Top;
            }
        }

        /// <summary>
        /// Converts screen margins back into image pixels by dividing by 96 / EditImageDpi, the
        /// inverse of AdjustCorners. At 300 dpi, margin 320 becomes pixel 1000. Casting to int
        /// truncates any fraction.
        /// </summary>
        private void UpdateQuadrilateralAfterEdit()
        {
            if (null != this._quadrilateral)
            {
                // we could edit the image before the end of the first step so
                // we should use EditImageDpi instead EnhancedImageDpi
                double factor = 96.0 / this.EditImageDpi; 

                this._quadrilateral.UpperLeftCorner.x = (int)(this.UpperLeftCornerMargin.Left/factor);
                this._quadrilateral.UpperLeftCorner.y = (int)(this.UpperLeftCornerMargin.Top/factor);

                this._quadrilateral.UpperRightCorner.x = (int)(this.UpperRightCornerMargin.Left/factor);
                this._quadrilateral.UpperRightCorner.y = (int)(this.UpperRightCornerMargin.Top/factor);

                this._quadrilateral.LowerLeftCorner.x = (int)(this.LowerLeftCornerMargin.Left/factor);
                this._quadrilateral.LowerLeftCorner.y = (int)(this.LowerLeftCornerMargin.Top/factor);

                this._quadrilateral.LowerRightCorner.x = (int)(this.LowerRightCornerMargin.Left/factor);
                this._quadrilateral.LowerRightCorner.y = (int)(this.LowerRightCornerMargin.Top/factor);
            }
        }

        /// <summary>
        /// updating the original image edgoes from quadrilateral determined at image detection
        /// or adjusted by user. 
        /// </summary>
        private void UpdateOriginalImageEdges()
        {
            // update the edges
            OriginalLeftEdgeX1 = this._quadrilateral.UpperLeftCorner.x;
            // Each side joins two neighbouring corners: left is upper-left to lower-left, top is
            // upper-left to upper-right, right is upper-right to lower-right, and bottom is
            // lower-left to lower-right.
            OriginalLeftEdgeY1 = this._quadrilateral.UpperLeftCorner.y;
            OriginalLeftEdgeX2 = this._quadrilateral.LowerLeftCorner.x;
            OriginalLeftEdgeY2 = this._quadrilateral.LowerLeftCorner.y;
            OriginalTopEdgeX1 = this._quadrilateral.UpperLeftCorner.x;
            OriginalTopEdgeY1 = this._quadrilateral.UpperLeftCorner.y;
            OriginalTopEdgeX2 = this._quadrilateral.UpperRightCorner.x;
            OriginalTopEdgeY2 = this._quadrilateral.UpperRightCorner.y;
            OriginalRightEdgeX1 = this._quadrilateral.UpperRightCorner.x;
            OriginalRightEdgeY1 = this._quadrilateral.UpperRightCorner.y;
            OriginalRightEdgeX2 = this._quadrilateral.LowerRightCorner.x;
            OriginalRightEdgeY2 = this._quadrilateral.LowerRightCorner.y;
            OriginalBottomEdgeX1 = this._quadrilateral.LowerLeftCorner.x;
            OriginalBottomEdgeY1 = this._quadrilateral.LowerLeftCorner.y;
            OriginalBottomEdgeX2 = this._quadrilateral.LowerRightCorner.x;
            OriginalBottomEdgeY2 = this._quadrilateral.LowerRightCorner.y;
            this.ShowEdges = Visibility.Visible;

            // 16 is the fallback used for a dimension that is 0 or negative.
            double thicknessDefault = 16.0; 

            // set the default edge thickness
            double dpi = 72.0; 
            // Each dimension divided by 72 gives a candidate and the larger one wins. A 2400 ×
            // 3000 image gives 33.3 and 41.7, so the thickness is 41.7.
            double thicknessEnhancedImageWidth = this.EnhancedImageWidth > 0 ? (this.EnhancedImageWidth / dpi) : thicknessDefault;
            double thicknessEnhancedImageHeight = this.EnhancedImageHeight > 0 ? (this.EnhancedImageHeight / dpi) : thicknessDefault;
            thicknessDefault = Math.Max(thicknessEnhancedImageWidth, thicknessEnhancedImageHeight);
            this.EdgeThickness = thicknessDefault;
        }

        /// <summary>
        /// Builds a new BitmapImage over the given stream, or sets null when there is none. The
        /// stream stays referenced by the image, so it must not be closed while it is displayed.
        /// </summary>
        private void UpdateEnhancedImage(Stream stream)
        {
            BitmapImage image = null;
            if (null != stream)
            {
                stream.Position = 0; 
                image = new BitmapImage();
                image.BeginInit();
                // Rewound first so decoding starts at the beginning of the enhanced data.
                image.StreamSource = stream;
                image.EndInit();
            }
            this.EnhancedImageSource = image;
        }

        /// <summary>
        /// Copies the four corner margins into the editable edge lines; it must be called after any
        /// change to the corners, or the drawn edges will not match them.
        /// </summary>
        public void AdjustEdges()
        {
            this.LeftEdgeX1 = UpperLeftCornerMargin.Left;
            this.LeftEdgeY1 = UpperLeftCornerMargin.Top; 
            this.LeftEdgeX2 = LowerLeftCornerMargin.Left;
            this.LeftEdgeY2 = LowerLeftCornerMargin.Top;

            this.TopEdgeX1 = UpperLeftCornerMargin.Left;
            this.TopEdgeY1 = UpperLeftCornerMargin.Top;
            this.TopEdgeX2 = UpperRightCornerMargin.Left;
            this.TopEdgeY2 = UpperRightCornerMargin.Top;


            this.RightEdgeX1 = UpperRightCornerMargin.Left;
            this.RightEdgeY1 = UpperRightCornerMargin.Top;
            this.RightEdgeX2 = LowerRightCornerMargin.Left;
            this.RightEdgeY2 = LowerRightCornerMargin.Top;

            this.BottomEdgeX1 = LowerLeftCornerMargin.Left;
            this.BottomEdgeY1 = LowerLeftCornerMargin.Top;
            this.BottomEdgeX2 = LowerRightCornerMargin.Left;
            this.BottomEdgeY2 = LowerRightCornerMargin.Top;
        }

        /// <summary>
        /// Scales detected pixel corners into screen margins by 96 / EditImageDpi. A 96 dpi image
        /// gives a factor of 1; a 192 dpi image halves each coordinate.
        /// </summary>
        private void AdjustCorners()
        {
            if (null != this._quadrilateral)
            {
                double factor = 96.0 / this.EditImageDpi;

                this.UpperLeftCornerMargin = new Thickness(this._quadrilateral.UpperLeftCorner.x * factor,
                                                           this._quadrilateral.UpperLeftCorner.y * factor,
                                                           0, 0);
                this.UpperRightCornerMargin = new Thickness(this._quadrilateral.UpperRightCorner.x * factor,
                                                            this._quadrilateral.UpperRightCorner.y * factor,
                                                            0, 0);

                this.LowerLeftCornerMargin = new Thickness(this._quadrilateral.LowerLeftCorner.x * factor,
                                                           this._quadrilateral.LowerLeftCorner.y * factor,
                                                           0, 0);
                this.LowerRightCornerMargin = new Thickness(this._quadrilateral.LowerRightCorner.x * factor,
                                                            this._quadrilateral.LowerRightCorner.y * factor,
                                                            0, 0);
            }
        }

        /// <summary>
        /// Shows a file in both the original and edit views; a null or empty path clears both.
        /// </summary>
        private void UpdateOriginalImage(string imageName)
        {
            if (!string.IsNullOrEmpty(imageName))
            {
                BitmapImage bmImage = new BitmapImage();
                bmImage.BeginInit();
                // The path must be absolute; a relative path throws from the Uri constructor.
                bmImage.UriSource = new Uri(imageName, UriKind.Absolute);
                bmImage.EndInit();
                this.OriginalImageSource = bmImage;
                this.EditImageSource = bmImage;
            }
            else
            {
                this.OriginalImageSource = null;
                this.EditImageSource = null; 
            }
        }

        /// <summary>
        /// Writes the enhanced result into outputStream only when both a stream and a quadrilateral
        /// exist, using the proxy created by the last detection.
        /// </summary>
        private void EnhanceDocument(Stream outputStream)
        {
            if (outputStream != null && this._quadrilateral != null)
            {
                this._docEnhanceProxy.Enhance(outputStream, this._quadrilateral);
            }
        }
        #endregion

        #region Internal types

        /// <summary>
        /// The screens the app moves between; assigning Stage applies each one's visibility set.
        /// </summary>
        public enum AppStages
        {
            Welcome,
            PlaceHolder,
            PreView,
            Edit,
            Share, 
            TakePhoto
        }

        /// <summary>
        /// for now we try to adjust the back button just
        /// for landscape and portrait mode
        /// </summary>
        public enum ScreenOrientationModes
        {
            /// <summary>
            /// As the first member, Landscape is the default of _screenMode, so until ScreenMode is
            /// set ShowZoom appears in PreView and Share.
            /// </summary>
            Landscape,
            Portrait
        }

        #endregion

        #region Members

        /// <summary>
        /// Every zoom-in or zoom-out step multiplies or divides the current scale by this amount.
        /// </summary>
        private double _zoomFactor = 1.5;

        private Visibility _showEdges = Visibility.Collapsed;
        /// <summary>
        /// Edge stroke width until UpdateOriginalImageEdges computes one from the enhanced image
        /// size.
        /// </summary>
        private double _edgeThickness = 10.0;

        /// <summary>
        /// Default Thickness is all zeros, so before detection every corner sits at the top-left.
        /// </summary>
        private Thickness _upperLeftCornerMargin = new Thickness();
        private Thickness _upperRightCornerMargin = new Thickness();
        private Thickness _lowerLeftCornerMargin = new Thickness();
        private Thickness _lowerRightCornerMargin = new Thickness();

        // corner margins saved when the edit stage starts
        private Thickness _tempUpperLeftCornerMargin = new Thickness();
        /// <summary>
        /// Filled only by EditImageCmd; restoring them before any edit resets the corners to zero.
        /// </summary>
        private Thickness _tempUpperRightCornerMargin = new Thickness();
        private Thickness _tempLowerLeftCornerMargin = new Thickness();
        private Thickness _tempLowerRightCornerMargin = new Thickness();
        /// <summary>
        /// The same purple that CheckQuadrilateral uses for a usable quadrilateral, so the fill
        /// starts in the "good" colour.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _fillColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 130, 41, 128));

        /// <summary>
        /// Starts Hidden, but the constructor's assignment of the Welcome stage immediately changes
        /// it to Collapsed.
        /// </summary>
        private Visibility _showOriginal = Visibility.Hidden;
        private Visibility _showWelcome = Visibility.Collapsed; 
        private Visibility _showImageContent = Visibility.Collapsed; 
        private Visibility _showPlaceHolder = Visibility.Collapsed; 
        private Visibility _showPreView = Visibility.Collapsed;
        private Visibility _showCamera = Visibility.Collapsed;  
        private Visibility _showTakePhoto = Visibility.Collapsed; 
        private Visibility _showLoadImage = Visibility.Collapsed; 
        private Visibility _showEdit = Visibility.Collapsed; 
        private Visibility _showBackButton = Visibility.Hidden; 
        private Visibility _showShare = Visibility.Collapsed; 
        private Visibility _showCameraPreview = Visibility.Collapsed; 
        private Visibility _showCameraConfirm = Visibility.Collapsed;
        private Stretch _stretchEnhancedImage = Stretch.Uniform; 
        private Stretch _stretchEditImage = Stretch.Uniform;
        /// <summary>
        /// Both scales start at 1, meaning natural size, until the first fit-to-screen replaces
        /// them.
        /// </summary>
        private double _scaleEditImage = 1.0; 
        private double _scaleEnhancedImage = 1.0; 
        private bool _enableChangeCamera = true;
        private bool _enableResolutionSelection = true;
  
        // image for preview (first image after PageLift)
        private ImageSource _originalImageSource;

        // image for edit  
        private ImageSource _editImageSource;  

        // image to share (before go to freeform)
        private ImageSource _enhancedImageSource;

        /// <summary>
        /// These DPI and size values are plain fields without change notification; only the
        /// commands read them.
        /// </summary>
        private double _enhancedImageDpi;
        private double _editImageDpi;

        private double _enhancedImageWidth;
        private double _editImageWidth;

        private double _enhancedImageHeight;
        private double _editImageHeight;

        private ScreenOrientationModes _screenMode; 

        /// <summary>
        /// Backing fields for the original-image edges, in the same units as the quadrilateral they
        /// are copied from.
        /// </summary>
        private double _originalLeftEdgeX1;
        private double _originalLeftEdgeX2;
        private double _originalLeftEdgeY1;
        private double _originalLeftEdgeY2;

        private double _originalTopEdgeX1;
        private double _originalTopEdgeX2;
        private double _originalTopEdgeY1;
        private double _originalTopEdgeY2;

        private double _originalRightEdgeX1;
        private double _originalRightEdgeX2;
        private double _originalRightEdgeY1;
        private double _originalRightEdgeY2;

        private double _originalBottomEdgeX1;
        private double _originalBottomEdgeX2;
        private double _originalBottomEdgeY1;
        private double _originalBottomEdgeY2;

        /// <summary>
        /// Starts at 0, the first of the four angles RotateImagePerUserAction maps.
        /// </summary>
        private int _rotationAngle; 

        private double _leftEdgeX1;
        private double _leftEdgeX2;
        private double _leftEdgeY1;
        private double _leftEdgeY2;

        private double _topEdgeX1;
        private double _topEdgeX2;
        private double _topEdgeY1;
        private double _topEdgeY2;

        private double _rightEdgeX1;
        private double _rightEdgeX2;
        private double _rightEdgeY1;
        private double _rightEdgeY2;

        private double _bottomEdgeX1;
        private double _bottomEdgeX2;
        private double _bottomEdgeY1;
        private double _bottomEdgeY2;
        private Visibility _showTitle;
        private Visibility _showZoom;
        private bool _enableCamera;
        private bool _enablePageLift;
        /// <summary>
        /// Written only through the Stage setter, which also rebuilds the visibility flags.
        /// </summary>
        private AppStages _stage;

        #region Commands
        /// <summary>
        /// Each command is created once in the constructor and bound to one private handler method.
        /// </summary>
        private readonly ICommand _rotateCounterClockwise;
        private readonly ICommand _rotateClockwise;
        private readonly ICommand _zoomInImage;
        private readonly ICommand _zoomOutImage;
        private readonly ICommand _fitToScreenImage;
        private readonly ICommand _actualSizeImage;
        private readonly ICommand _back; 
        private readonly ICommand _editImage;
        private readonly ICommand _loadImage;
        private readonly ICommand _saveImage;
        private readonly ICommand _shareImage;
        private readonly ICommand _printImage; 
        private readonly ICommand _emailImage;
        private readonly ICommand _cancelPageLift; 
        private readonly ICommand _PageLift; 
        private readonly ICommand _resetEdit; 
        private readonly ICommand _takePhoto;
        private readonly ICommand _changeCamera;
        private readonly ICommand _snapPhoto;
        /// <summary>
        /// Holds the frame from the last capture until the user confirms it or captures another.
        /// </summary>
        private BitmapSource _snapShot; 
        private readonly ICommand _photoOk;
        private readonly ICommand _retake;
        
        #endregion 

        #endregion

        #region Camera Variables

        // list of resolutions supported by device 
        private ObservableCollection<DsCamera.ResolutionStrings> _resolutions = new ObservableCollection<DsCamera.ResolutionStrings>();  

        /// <summary>
        /// Recreated by most commands; it may also have been disposed, since several paths dispose
        /// it before the next one is created.
        /// </summary>
        private DsCamera.Capture _cameraDevices;
        private DsDevice _currentCamera;
        /// <summary>
        /// Index into Resolutions used by PhotoOkCmd; it must stay below the list's count.
        /// </summary>
        private int _currentResolutionIndex;
        private IntPtr _cameraHostHandle = IntPtr.Zero;

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        #endregion 
    }
}
