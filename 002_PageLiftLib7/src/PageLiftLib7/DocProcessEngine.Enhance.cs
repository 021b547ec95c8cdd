using System;


namespace PageLiftLib7
{
    public sealed partial class DocProcessEngine
    {
        /// <summary>
        /// The page inside the corners given, straightened and cleaned: the paper white, its
        /// shading gone and the contrast raised, colour ink kept. 4 bytes a pixel (R, G, B and one
        /// unused), as the DocEnhanceImage the engine was built from.
        /// </summary>
        public unsafe DocEnhanceImage Enhance(Quadrilateral quadrilateral)
        {
            QUADRILATERAL* quad = (QUADRILATERAL*) Module1.@new(96U);
            for (int index = 0; index < 24; ++index)
            {
                *(int*) ((nint) quad + index * 4) = 0;
            }
            Module1.UpdateQUADRILATERAL(quad, quadrilateral);
            RGBImage* page = Module1.DewarpPage(this.m_in, quad);
            Module1.delete((void*) quad);
            Module1.CleanPage((Image*) page);

            int width = *(int*) ((nint) page + 384);
            int height = *(int*) ((nint) page + 388);
            byte* source = (byte*) *(int*) ((nint) page + 4);
            byte[] pixels = new byte[width * height * 4];
            for (int index = 0; index < width * height; ++index)
            {
                pixels[index * 4] = source[index * 3];
                pixels[index * 4 + 1] = source[index * 3 + 1];
                pixels[index * 4 + 2] = source[index * 3 + 2];
            }
            Module1.FreeImage((Image*) page);

            DocEnhanceImage output = new DocEnhanceImage();
            output.Width = width;
            output.Height = height;
            output.SetPixelArray(pixels);
            return output;
        }
    }
}
