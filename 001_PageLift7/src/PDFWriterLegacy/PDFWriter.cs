using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace PDFWriterLegacy
{
    //===============================================================
    //
    //  Writes JPEG images as pages of a PDF 1.3 file, one image
    //  per page.
    //
    // ===========================================================
    //
    public class PDFWriter
    {
        /// <summary>
        /// Selects /DeviceRGB or /DeviceGray for the image, which has to match the component count
        /// of the JPEG passed in.
        /// </summary>
        public enum DataType
        {
            Color = 0,
            Gray = 1
        }
        //-- PDF Header (PDF version 1.3)
        private const string PDF_VERSION = "%PDF-1.3\r";
        //-- Image header (XObject on bitmap selected for file)
        private const string PDF_IMAGE_HEADER = "<</Type /XObject /Subtype /Image /Name /Im{0} /Width {1} /Height {2} /Length {3} /ColorSpace {4} /BitsPerComponent 8 /Filter [ /DCTDecode ] >> stream\r";
        //-- Image footer (close document, specs the page
        private const string PDF_IMAGE_FOOTER_1 = "<< /Length {0} \r>>\rstream\r{1}endstream\rendobj\r";
        private const string PDF_IMAGE_FOOTER_2 = "<<\r/Type /Page\r/MediaBox [0 0 {0} {1}]\r";
        /// <summary>
        /// /Parent names the reserved Pages object, /Im{1} the image object and /Contents the
        /// content stream written just before.
        /// </summary>
        private const string PDF_IMAGE_FOOTER_3 = "/Parent {0} 0 R \r/Rotate 0 /Resources <<\r/ProcSet [/PDF /ImageC /ImageB /ImageI]\r/XObject <<\r/Im{1} {2} 0 R\r >>\r >>\r/Contents [ {3} 0 R\r]\r>>\rendobj\r";
        //-- PDF ending
        private const string PDF_ENDFILE_1 = "{0} 0 obj\r<<\r/Type /Pages\r/Kids [{1}]\r/Count {2}\r>>\rendobj\r";
        private const string PDF_ENDFILE_2 = "<<\r/Type /Catalog\r/Pages {0} 0 R  \r>>\rendobj\r";
        private const string PDF_ENDFILE_3 = "<< /Creator ()\r/CreationDate ()\r/Author ()\r/Producer ()\r/Title ()\r/Subject ()\r>>\rendobj\r";
        /// <summary>
        /// Every xref entry, the free one included, is exactly 20 bytes: ten-digit offset, space,
        /// five-digit generation, space, type letter, space, "\r". The count and /Size get the
        /// object count plus one for object zero.
        /// </summary>
        private const string PDF_ENDFILE_4 = "xref\r0 {0}\r0000000000 65535 f \r{1}trailer\r<<\r/Size {2}\r/Root {3} 0 R\r/Info {4} 0 R\r>>\rstartxref\r{5}\r%%EOF\r";

        //===============================================================
        //
        //  Variables for the pdf
        //
        //============================================================

        // Output stream
        private Stream m_writer;
        
        // Objects in the PDF written so far
        protected List<UInt64> m_ObjList;

        // Image dimensions
        protected uint m_width;
        protected uint m_height;

        // Last object written
        protected Int32 m_obj;

        // Pages object
        protected Int32 m_pages_obj;

        // List of images
        protected String m_pageList;

        protected Int32 m_imageNumber;


        /// <summary>
        /// StartFile must run first; until then InsertImage returns false.
        /// </summary>
        public PDFWriter()
        {
            m_ObjList = null;
            m_height = 0;
            m_obj = 0;
            m_width = 0;
            m_pageList = null;
            m_pages_obj = 0;
            m_imageNumber = 0;
            m_writer = null;
        }

        //===============================================================
        //
        //  Returns the current position in the output file in bytes
        //
        //  return value        file position in bytes
        //
        //============================================================
        protected UInt64 CurrentStreamPosition()
        {
            // Offsets come from the FileStream itself, so they include bytes still in its buffer.
            // Needs an open file.
            return (UInt64)m_writer.Position;
        }
        //===============================================================
        //
        //  Save the buffer to the disk
        //
        //============================================================
        protected void Save()
        {
            if (m_writer != null)
            {
                m_writer.Flush();
                m_writer.Dispose();
                m_writer.Close();
                m_writer = null;
            }
        }
        //===============================================================
        //
        //  Create file to store the pdf
        //
        //  outputFile          file name
        //
        //============================================================
        public void StartFile(String outputFile)
        {
            if (m_writer != null)
            {
                Save();
            }
            // FileMode.Create truncates an existing file. A document still open is closed as it
            // is, without xref or trailer, and the new one starts with no objects or pages.
            m_ObjList = null;
            m_obj = 0;
            m_pages_obj = 0;
            m_pageList = null;
            m_imageNumber = 0;
            m_writer = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite);
            EncodeWrite(PDF_VERSION);
        }
        //===============================================================
        //
        //  Writes a string to the buffer
        //
        //  s                   string
        //
        //============================================================
        private void EncodeWrite(String s)
        {
            // All templates are ASCII, so one character is one byte. The /Length in
            // PDF_IMAGE_FOOTER_1 relies on im.Length equalling the byte count.
            byte[] arrBytes = Encoding.UTF8.GetBytes(s);
            m_writer.Write(arrBytes, 0, arrBytes.Length);
        }

        //===============================================================
        //
        //  Add an entry to the PDF
        //
        //  gen_num             Generation number
        //
        //============================================================
        protected Int32 AddObj(Int32 gen_num)
        {
            if (m_ObjList == null)
            {
                m_ObjList = new List<UInt64>();
            }

            // The offset is recorded before "N 0 obj" is written, as the xref needs. Object N sits
            // at index N - 1, and numbering starts at 1.
            m_ObjList.Add(CurrentStreamPosition());

            String s = m_ObjList.Count.ToString() + " " + gen_num.ToString() + " obj\r";
            EncodeWrite(s);

            return m_ObjList.Count;
        }

        //===============================================================
        //
        //  Image header
        //
        //  streamImage         Bitmap
        //  colorGray           colourSpace for PDF file
        //
        //  This file writes the image with:
        //  Compression         JPEG
        //  Sample              8 bits per component
        //
        //  method will return true if success or false if fails
        //
        //============================================================
        public bool InsertImage(MemoryStream streamImage, DataType colorGray)
        {

            // A null image writes nothing, keeps the file open and counts as success.
            if (streamImage == null)
            {
                return true;
            }
            bool bResult = false;
            try
            {
                streamImage.Position = 0;
                BitmapFrame frame = BitmapFrame.Create(streamImage);

                uint newWidthStream = (uint)frame.PixelWidth;
                uint newHeightStream = (uint)frame.PixelHeight;

                // Only the horizontal resolution is used, rounded to an integer, for both axes; 0
                // falls back to 96.
                int dpiMapping = Convert.ToInt32(frame.DpiX);
                if (dpiMapping == 0)
                {
                    dpiMapping = 96;
                }

                if (m_writer != null)
                {
                    // Ok, this is the next image in the file
                    m_width = newWidthStream;
                    m_height = newHeightStream;

                    // One more
                    this.m_imageNumber++;

                    // Info header
                    long imgLength = streamImage.Length;
                    // Decoding moved the position, so it is rewound before the JPEG bytes are
                    // copied verbatim.
                    streamImage.Seek(0, SeekOrigin.Begin);

                    // EndPage links the page resources to this image object through m_obj.
                    m_obj = AddObj(0);
                    String s = String.Format(PDF_IMAGE_HEADER, m_imageNumber.ToString(), m_width.ToString(), m_height.ToString(), imgLength.ToString(),
                                    (colorGray == DataType.Color) ? "/DeviceRGB" : "/DeviceGray");

                    EncodeWrite(s);

                    byte[] buffer = new byte[1024];
                    long bytesCopied = 0;
                    while (bytesCopied < imgLength)
                    {
                        int bytesRead = streamImage.Read(buffer, 0, 1024);
                        bytesCopied += bytesRead;

                        if (bytesRead == 0)
                        {
                            break;
                        }
                        m_writer.Write(buffer, 0, bytesRead);
                    }
                    EncodeWrite("endstream\rendobj\r");

                    bResult = EndPage(dpiMapping);
                }

                // The caller's stream is closed here on success.
                streamImage.Close();
            }
            catch (Exception )
            {
            }

            // On any failure, a swallowed exception included, the file is closed without pages
            // tree, xref or trailer, and later InsertImage calls return false.
            if (!bResult)
            {
                // Close the document
                Save();
            }
            return bResult;
        }

        //===============================================================
        //
        //  Image footer
        //
        //  dpi                 resolution of the image
        //
        //============================================================
        private bool EndPage(double dpi)
        {
            bool rValue = false;

            // Compute width and height in points
            double w = m_width * 72.0 / dpi;
            // Points are pixels * 72 / dpi, e.g. 2480 pixels at 300 dpi give 595.20 points.
            double h = m_height * 72.0 / dpi;

            if (m_obj > 0)
            {
                // Send the mapping
                string im = "q " + w.ToString("F2", CultureInfo.InvariantCulture) + " 0 0 "
                    + h.ToString("F2", CultureInfo.InvariantCulture) + " 0.00 0.00 cm 1 g /Im"
                    + m_imageNumber.ToString() + " Do Q\r";


                // Matching page for the picture
                int obj1 = AddObj(0);
                // The content stream scales the unit image square to w by h points at the origin.
                String s = String.Format(PDF_IMAGE_FOOTER_1, im.Length, im);
                EncodeWrite(s);

                int obj0 = AddObj(0);

                // Rounded up so the image fits, e.g. 595.20 points gives a 596-point box.
                s = String.Format(PDF_IMAGE_FOOTER_2, Math.Ceiling(w).ToString(), Math.Ceiling(h).ToString());
                EncodeWrite(s);

                // Link it to the pages container
                if (m_pages_obj == 0)
                {
                    // Add a place holder for the pages
                    m_ObjList.Add(0);
                    // The Pages object number is reserved once, with offset 0 until EndFile fills
                    // it in. On the first page the objects are image 1, content 2, page 3 and
                    // Pages 4; the second page then uses 5, 6 and 7.
                    m_pages_obj = m_ObjList.Count;
                }
                // m_pageList starts null, and null plus a string gives " 3 0 R" for the first
                // page.
                m_pageList = m_pageList + " " + obj0.ToString() + " 0 R";

                s = String.Format(PDF_IMAGE_FOOTER_3, m_pages_obj.ToString(), m_imageNumber.ToString(), m_obj.ToString(), obj1.ToString());
                EncodeWrite(s);

                rValue = true;
            }
            return rValue;
        }
        //===============================================================
        //
        //  PDF ending
        //
        //============================================================
        public void EndFile()
        {
            // With no page written, nothing more goes out and the file is just closed. A file that
            // a failed InsertImage closed already gets nothing more either.
            if (m_pages_obj > 0 && m_writer != null)
            {
                Int32 pagecount = this.m_imageNumber;

                // Replace place holder in pages container
                m_ObjList[m_pages_obj - 1] = CurrentStreamPosition();

                // Written at the offset just stored for the reserved Pages number; Kids lists
                // every page object.
                String s = String.Format(PDF_ENDFILE_1, m_pages_obj.ToString(), m_pageList, pagecount.ToString());
                EncodeWrite(s);

                Int32 obj0 = AddObj(0);
                s = String.Format(PDF_ENDFILE_2, m_pages_obj.ToString());
                EncodeWrite(s);

                Int32 obj1 = AddObj(0);
                EncodeWrite(PDF_ENDFILE_3);


                // startxref must give the offset where "xref" begins, so it is taken before the
                // table is written.
                UInt64 xref = CurrentStreamPosition();
                // Offsets are formatted with the invariant culture
                String startXREF = m_ObjList.Aggregate((String)null, (string current, UInt64 val) => current + val.ToString("0000000000", CultureInfo.InvariantCulture) + " 00000 n \r");

                // Root is the catalog and Info the empty document-info object written just above.
                s = String.Format(PDF_ENDFILE_4, (m_ObjList.Count + 1).ToString(), startXREF,
                    (m_ObjList.Count + 1).ToString(), obj0.ToString(), obj1.ToString(), xref.ToString());
                EncodeWrite(s);
            }
            Save();
        }
    }
}
