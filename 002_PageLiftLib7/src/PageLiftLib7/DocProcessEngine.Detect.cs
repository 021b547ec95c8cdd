using System;


namespace PageLiftLib7
{
    public sealed partial class DocProcessEngine
    {
        /// <summary>
        /// The page's four corners in the photo's pixels (x the column, y the row), or null when
        /// no page is found.
        /// </summary>
        public unsafe Quadrilateral DetectQuadrilaterals()
        {
            QUADRILATERAL* quad = (QUADRILATERAL*) Module1.@new(96U);
            Quadrilateral quadrilateral = null;
            if (Module1.FindPageQuadrilateral(this.m_in, quad) != 0)
            {
                quadrilateral = Module1.ConvertQUADRILATERALToQuadrilateral(quad);
            }
            Module1.delete((void*) quad);
            return quadrilateral;
        }
    }
}
