using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using PageLiftLib7;


namespace PageLift7
{
    /// <summary>
    /// Holds the engine between calls. DetectQuadrilateral builds it from the photo and Enhance
    /// works on that same photo, so the two must be called in that order.
    /// </summary>
    public class DocEnhanceProxy
    {

        private DocProcessEngine _docProcessEngine;
        
        // This private method is for data conversion only
        private DocEnhanceImage ConvertBitmapFrameToDocEnhanceImage(BitmapFrame bitmapFrame)
        {
            DocEnhanceImage enhanceImage = new DocEnhanceImage();

            int width = bitmapFrame.PixelWidth;
            int height = bitmapFrame.PixelHeight;

            // A colour JPEG decodes to 24-bit BGR; the engine takes 4 bytes a pixel, so the frame
            // is read as Bgr32.
            BitmapSource bgr32Frame = new FormatConvertedBitmap(bitmapFrame, PixelFormats.Bgr32, null, 0);

            // calculate stride ,height in bytes that must be allocated contiguously in memory to hold an 
            // image array in row-major order.  It is also the width of the image in bytes
            int stride = (width * bgr32Frame.Format.BitsPerPixel + 7) / 8;

            // The +7 rounds partial bytes up. A 32-bit format 1000 pixels wide gives (32000 + 7) /
            // 8 = 4000 bytes per row, so the buffer is 4000 * height bytes.
            byte[] imageBytes = new Byte[height * stride];

            // Copy the image into an array of 8-bit unsigned integers with a 
            // row-major layout.
            bgr32Frame.CopyPixels(imageBytes, stride, 0);

            // IMPORTANT: Bgr32 format order must be ordulated back to
            //            Rgb format, for compatibility with OpenCV and 
            //            PDF library.
            for (int index = 0; index < imageBytes.Length; index += 4)
            {
                // Every four bytes are taken as one pixel and bytes 0 and 2 swap, so B,G,R,X
                // becomes R,G,B,X while bytes 1 and 3 stay put.
                byte holder = imageBytes[index];
                imageBytes[index] = imageBytes[index + 2];
                imageBytes[index + 2] = holder;
            }

            enhanceImage.SetPixelArray(imageBytes);

            enhanceImage.Width = width;
            enhanceImage.Height = height;

            return enhanceImage;

        }

        private void WriteDocEnhanceImageToStream(DocEnhanceImage outputImage, Stream outputStream)
        {
            if (outputImage != null && outputStream != null)
            {
                byte[] imageBytes = outputImage.GetPixelArray();

                // IMPORTANT: Bgr32 format order must be ordulated back to
                //            Rgb format, for compatibility with OpenCV and 
                //            PDF library.
                for (int index = 0; index < imageBytes.Length; index += 4)
                {
                    // The same swap again turns the engine's R,G,B,X back into B,G,R,X, the order
                    // Bgr32 below expects.
                    byte holder = imageBytes[index];
                    imageBytes[index] = imageBytes[index + 2];
                    imageBytes[index + 2] = holder;
                }

                PixelFormat outputPixelFormat = PixelFormats.Bgr32;
                // Bgr32 has 32 bits per pixel, so the stride is Width * 4, e.g. 3200 bytes for 800
                // pixels. The array must hold Height such rows.
                int stride = (outputImage.Width * outputPixelFormat.BitsPerPixel + 7) / 8;

                // If the JPEG keeps this 96 dpi, PDFWriter maps 960 pixels to 960 * 72 / 96 = 720
                // points.
                BitmapSource outputBitmapSource = BitmapSource.Create(outputImage.Width,
                                                       outputImage.Height,
                                                       96.0d, 96.0d,
                                                       PixelFormats.Bgr32,
                                                       null,
                                                       imageBytes,
                                                       stride);


                // PDFWriter embeds these bytes unchanged as a DCTDecode stream, so the output must
                // stay JPEG.
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(outputBitmapSource));

                // Written at the stream's current position; the stream is left open and not
                // rewound.
                encoder.Save(outputStream);
            }

        }

        /// <summary>
        /// Returns null only for a null stream. Otherwise every corner lies within 0..Width and
        /// 0..Height, or the whole frame is used.
        /// </summary>
        public Quadrilateral DetectQuadrilateral(Stream inputStream)
        {
            Quadrilateral quad = null;

            if (inputStream != null)
            {
                // Create an image from the stream supplied by the caller
                BitmapFrame bitmapFrame = BitmapFrame.Create(inputStream);

                // Convert the image to DocEnhance image object so it can
                // be passed as a parameter to the DocProcessEngine
                DocEnhanceImage enhanceImage = ConvertBitmapFrameToDocEnhanceImage(bitmapFrame);

                _docProcessEngine = new DocProcessEngine(enhanceImage);

                // RUN THE ALGORITHM TO FIND A QUADRILATERAL IN THE IMAGE
                quad = _docProcessEngine.DetectQuadrilaterals();

                // Check the results, if they are not between the corners, 
                // then something went wrong
                bool validQuadrilateral = true;

                // Each test runs only while all earlier ones passed, so the first out-of-range
                // coordinate settles the result. Bounds are inclusive, so a corner at exactly
                // Width or Height passes.
                if (quad != null)
                {
                    validQuadrilateral = validQuadrilateral ? quad.UpperLeftCorner.x >= 0 &&
                                                            quad.UpperLeftCorner.x <= enhanceImage.Width : validQuadrilateral;
                    validQuadrilateral = validQuadrilateral ? quad.UpperLeftCorner.y >= 0 &&
                                                              quad.UpperLeftCorner.y <= enhanceImage.Height : validQuadrilateral;

                    validQuadrilateral = validQuadrilateral ? quad.UpperRightCorner.x >= 0 &&
                                                              quad.UpperRightCorner.x <= enhanceImage.Width : validQuadrilateral;
                    validQuadrilateral = validQuadrilateral ? quad.UpperRightCorner.y >= 0 &&
                                                              quad.UpperRightCorner.y <= enhanceImage.Height : validQuadrilateral;

                    validQuadrilateral = validQuadrilateral ? quad.LowerLeftCorner.x >= 0 &&
                                                              quad.LowerLeftCorner.x <= enhanceImage.Width : validQuadrilateral;
                    validQuadrilateral = validQuadrilateral ? quad.LowerLeftCorner.y >= 0 &&
                                                              quad.LowerLeftCorner.y <= enhanceImage.Height : validQuadrilateral;

                    validQuadrilateral = validQuadrilateral ? quad.LowerRightCorner.x >= 0 &&
                                                              quad.LowerRightCorner.x <= enhanceImage.Width : validQuadrilateral;
                    validQuadrilateral = validQuadrilateral ? quad.LowerRightCorner.y >= 0 &&
                                                              quad.LowerRightCorner.y <= enhanceImage.Height : validQuadrilateral;

                }

                //  If no quadrilateral has been found, so define the 
                //  full image as the quadrilateral we want
                if (quad == null || !validQuadrilateral)
                {
                    // Corners sit on the outermost pixels, e.g. a 1000 x 800 image gives (0,0),
                    // (999,0), (0,799) and (999,799).
                    quad = new Quadrilateral();
                    quad.UpperLeftCorner.x = 0;
                    quad.UpperLeftCorner.y = 0;

                    quad.UpperRightCorner.x = enhanceImage.Width - 1;
                    quad.UpperRightCorner.y = 0;

                    quad.LowerLeftCorner.x = 0;
                    quad.LowerLeftCorner.y = enhanceImage.Height - 1;

                    quad.LowerRightCorner.x = enhanceImage.Width - 1;
                    quad.LowerRightCorner.y = enhanceImage.Height - 1;

                }

            }

            return quad;
        }

        /// <summary>
        /// Returns false, writing nothing, unless DetectQuadrilateral has run first.
        /// </summary>
        public bool Enhance(Stream outputStream, Quadrilateral quadrilateral)
        {
            bool isEnhanced = false;

            if (_docProcessEngine != null && outputStream != null)
            {
                // Call the engine to perform the perspective dewarping (3D) 
                // and the image enhancment (color, bw, contrast, etc.) to
                // capture what the user sees as the clean capture
                DocEnhanceImage outputImage =
                    _docProcessEngine.Enhance(quadrilateral);

                // OK lets write it to the stream passed in here so it can be 
                // returned to the UI for preview
                WriteDocEnhanceImageToStream(outputImage, outputStream);

                // True once the engine has been called, even when its result was null and nothing
                // was written.
                isEnhanced = true;
            }

            return isEnhanced;
        }

    }
}
