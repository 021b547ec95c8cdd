using System;

internal partial class Module1
{
  // The reduced copy's longer side, and how far round its gradient's direction an edge pixel votes.
  private const int DetectSize = 320;
  private const int VoteSpread = 3;
  // Candidate lines kept for each of the two directions, and how far an edge pixel's gradient may
  // turn from a side's normal and still support it.
  private const int LinesPerDirection = 16;
  private const int SideAngleTolerance = 15;

  /// <summary>
  /// Finds the page in the photo and writes its corners to quad (as ConvertQUADRILATERALToQuadrilateral
  /// reads them, in the photo's pixels); returns 0, writing nothing, when no page is found.
  /// A grey copy reduced to DetectSize pixels on its longer side is blurred; its gradient, with the
  /// weak values cleared, votes for straight lines near each pixel's gradient direction; of the
  /// strongest roughly horizontal and roughly vertical lines, the two pairs whose crossings make
  /// the convex, page-sized quadrilateral best supported by the edges along its four sides win. Each
  /// side is then fitted to the edge pixels along it, and the corners scaled back to the photo.
  /// </summary>
  internal static unsafe int FindPageQuadrilateral(RGBImage* photo, QUADRILATERAL* quad)
  {
    int photoWidth = *(int*) ((nint) photo + 384);
    int photoHeight = *(int*) ((nint) photo + 388);
    double scale = Math.Min(1.0, (double) DetectSize / Math.Max(photoWidth, photoHeight));
    int width = (int) (photoWidth * scale + 0.5);
    int height = (int) (photoHeight * scale + 0.5);
    if (width < 16 || height < 16)
      return 0;
    RGBImage* small = Module1.ResizeBoxRgb(photo, scale);
    GRAYImage* gray = Module1.pn((GRAYImage*) Module1.@new(404U), width, height, 72f, 72f, null);
    byte* rgb = (byte*) *(int*) ((nint) small + 4);
    byte* pixel = (byte*) *(int*) ((nint) gray + 4);
    for (int index = 0; index < width * height; ++index)
      pixel[index] = (byte) ((rgb[index * 3] * 77 + rgb[index * 3 + 1] * 150 + rgb[index * 3 + 2] * 29) >> 8);
    Module1.FreeImage((Image*) small);
    Module1.GaussianBlurGrayInPlace(gray, 5, 1f);

    // Gradient magnitude (Sobel, over 8) and the direction of its normal, theta in degrees 0..179,
    // with rho = row * cos(theta) + column * sin(theta).
    float* grad = (float*) Module1.@new((uint) (width * height * 4));
    float* ang = (float*) Module1.@new((uint) (width * height * 4));
    float maxGrad = 0.0f;
    for (int row = 0; row < height; ++row)
    {
      for (int col = 0; col < width; ++col)
      {
        int index = row * width + col;
        grad[index] = 0.0f;
        ang[index] = 0.0f;
        if (row == 0 || col == 0 || row == height - 1 || col == width - 1)
          continue;
        byte* p = pixel + index;
        int gx = p[-width + 1] + 2 * p[1] + p[width + 1] - p[-width - 1] - 2 * p[-1] - p[width - 1];
        int gy = p[width - 1] + 2 * p[width] + p[width + 1] - p[-width - 1] - 2 * p[-width] - p[-width + 1];
        float magnitude = (float) (Math.Sqrt(gx * gx + gy * gy) / 8.0);
        grad[index] = magnitude;
        double theta = Math.Atan2(gx, gy) * (180.0 / Math.PI);
        if (theta < 0.0)
          theta += 180.0;
        ang[index] = (float) (theta >= 180.0 ? theta - 180.0 : theta);
        if (magnitude > maxGrad)
          maxGrad = magnitude;
      }
    }
    Module1.FreeImage((Image*) gray);
    float threshold = Math.Max(4f, maxGrad * 0.15f);
    Module1.ShrinkGradient(grad, width, height, threshold * 1.5f, threshold);

    int found = 0;
    LINE* lines = (LINE*) Module1.@new(2U * LinesPerDirection * 32U);
    int horizontal = Module1.FindLines(grad, ang, width, height, lines, 0);
    int vertical = Module1.FindLines(grad, ang, width, height, (LINE*) ((nint) lines + LinesPerDirection * 32), 90);
    // The chosen sides: top, right, bottom and left, 32 bytes each.
    LINE* sides = (LINE*) Module1.@new(128U);
    DPoint* corners = (DPoint*) Module1.@new(32U);
    float bestScore = 0.0f;
    for (int top = 0; top < horizontal; ++top)
    {
      for (int bottom = top + 1; bottom < horizontal; ++bottom)
      {
        for (int left = 0; left < vertical; ++left)
        {
          for (int right = left + 1; right < vertical; ++right)
          {
            LINE* h1 = (LINE*) ((nint) lines + top * 32);
            LINE* h2 = (LINE*) ((nint) lines + bottom * 32);
            LINE* v1 = (LINE*) ((nint) lines + (LinesPerDirection + left) * 32);
            LINE* v2 = (LINE*) ((nint) lines + (LinesPerDirection + right) * 32);
            // Top is the line higher at the middle column, left the one further left at the middle
            // row.
            if (Module1.LineRowAt(h1, width * 0.5) > Module1.LineRowAt(h2, width * 0.5))
            {
              LINE* swap = h1;
              h1 = h2;
              h2 = swap;
            }
            if (Module1.LineColAt(v1, height * 0.5) > Module1.LineColAt(v2, height * 0.5))
            {
              LINE* swap = v1;
              v1 = v2;
              v2 = swap;
            }
            float score = Module1.ScoreQuad(grad, ang, width, height, h1, v2, h2, v1, corners);
            if (score > bestScore)
            {
              bestScore = score;
              Buffer.MemoryCopy(h1, sides, 32, 32);
              Buffer.MemoryCopy(v2, (void*) ((nint) sides + 32), 32, 32);
              Buffer.MemoryCopy(h2, (void*) ((nint) sides + 64), 32, 32);
              Buffer.MemoryCopy(v1, (void*) ((nint) sides + 96), 32, 32);
            }
          }
        }
      }
    }
    if (bestScore > 0.0f)
    {
      // The corners of the winning sides, then of the sides refitted to their edge pixels, unless
      // the refit no longer makes a page.
      Module1.ScoreSides(grad, ang, width, height, sides, corners);
      LINE* fitted = (LINE*) Module1.@new(128U);
      Buffer.MemoryCopy(sides, fitted, 128, 128);
      Module1.FitSides(grad, ang, width, height, fitted, corners);
      if (Module1.ScoreSides(grad, ang, width, height, fitted, corners) <= 0.0f)
        Module1.ScoreSides(grad, ang, width, height, sides, corners);
      Module1.delete((void*) fitted);
      // A reduced pixel stands for a box of the photo; ResizeBoxRgb steps its boxes by
      // (size - box) / (reduced size - 1) and each box's centre lies (box - 1) / 2 further on.
      int boxRows = (height / 2 + photoHeight) / height;
      int boxCols = (width / 2 + photoWidth) / width;
      double stepRows = (double) (photoHeight - boxRows) / (height - 1);
      double stepCols = (double) (photoWidth - boxCols) / (width - 1);
      for (int index = 0; index < 4; ++index)
      {
        // DPoint order is upper-left, upper-right, lower-right, lower-left, as QUADRILATERAL's.
        double row = *(float*) ((nint) corners + index * 8) * stepRows + (boxRows - 1) * 0.5;
        double col = *(float*) ((nint) corners + index * 8 + 4) * stepCols + (boxCols - 1) * 0.5;
        *(float*) ((nint) quad + index * 24) = (float) Math.Max(0.0, Math.Min(photoHeight - 1, row + 0.5));
        *(float*) ((nint) quad + index * 24 + 4) = (float) Math.Max(0.0, Math.Min(photoWidth - 1, col + 0.5));
      }
      found = 1;
    }
    Module1.delete((void*) corners);
    Module1.delete((void*) sides);
    Module1.delete((void*) lines);
    Module1.delete((void*) ang);
    Module1.delete((void*) grad);
    return found;
  }

  /// <summary>
  /// The row at which a line crosses the column given.
  /// </summary>
  internal static unsafe double LineRowAt(LINE* line, double col)
  {
    double theta = *(float*) line * (Math.PI / 180.0);
    return (*(float*) ((nint) line + 4) - col * Math.Sin(theta)) / Math.Cos(theta);
  }

  /// <summary>
  /// The column at which a line crosses the row given.
  /// </summary>
  internal static unsafe double LineColAt(LINE* line, double row)
  {
    double theta = *(float*) line * (Math.PI / 180.0);
    return (*(float*) ((nint) line + 4) - row * Math.Cos(theta)) / Math.Sin(theta);
  }

  /// <summary>
  /// Fills lines (theta, rho and votes at +8) with the LinesPerDirection strongest lines within 45
  /// degrees of the direction given (0 horizontal, 90 vertical), each a local peak of the votes,
  /// none within 8 degrees and 8 pixels of a stronger one, and supported by at least a tenth of the
  /// shorter side; returns how many.
  /// </summary>
  internal static unsafe int FindLines(float* grad, float* ang, int width, int height, LINE* lines, int direction)
  {
    int diag = (int) Math.Ceiling(Math.Sqrt(width * width + height * height));
    int rhos = diag * 2 + 1;
    int* votes = (int*) Module1.@new((uint) (180 * rhos * 4));
    for (int index = 0; index < 180 * rhos; ++index)
      votes[index] = 0;
    for (int row = 0; row < height; ++row)
    {
      for (int col = 0; col < width; ++col)
      {
        int index = row * width + col;
        if (grad[index] <= 0.0f)
          continue;
        int normal = (int) (ang[index] + 0.5f);
        if (Module1.angDiff(normal, direction) > 45)
          continue;
        for (int spread = -VoteSpread; spread <= VoteSpread; ++spread)
        {
          int theta = (normal + spread + 360) % 180;
          double radians = theta * (Math.PI / 180.0);
          int rho = (int) Math.Round(row * Math.Cos(radians) + col * Math.Sin(radians));
          ++votes[theta * rhos + rho + diag];
        }
      }
    }
    int minVotes = Math.Min(width, height) / 10;
    int count = 0;
    for (int theta = 0; theta < 180; ++theta)
    {
      if (Module1.angDiff(theta, direction) > 45)
        continue;
      for (int rho = 1; rho < rhos - 1; ++rho)
      {
        int value = votes[theta * rhos + rho];
        if (value < minVotes || value < votes[theta * rhos + rho - 1] || value < votes[theta * rhos + rho + 1])
          continue;
        if (value < votes[(theta + 179) % 180 * rhos + rho] || value < votes[(theta + 1) % 180 * rhos + rho])
          continue;
        // Insert by votes; a line near a stronger one is passed over, a weaker one near it dropped.
        bool near = false;
        for (int k = 0; k < count && !near; ++k)
          near = Module1.SameLine((LINE*) ((nint) lines + k * 32), theta, rho - diag) && *(float*) ((nint) lines + k * 32 + 8) >= value;
        if (near)
          continue;
        int kept = 0;
        for (int k = 0; k < count; ++k)
        {
          LINE* other = (LINE*) ((nint) lines + k * 32);
          if (!Module1.SameLine(other, theta, rho - diag))
            Buffer.MemoryCopy(other, (void*) ((nint) lines + kept++ * 32), 32, 32);
        }
        count = kept;
        int at = count;
        while (at > 0 && *(float*) ((nint) lines + (at - 1) * 32 + 8) < value)
          --at;
        if (at >= LinesPerDirection)
          continue;
        for (int k = Math.Min(count, LinesPerDirection - 1); k > at; --k)
          Buffer.MemoryCopy((void*) ((nint) lines + (k - 1) * 32), (void*) ((nint) lines + k * 32), 32, 32);
        *(float*) ((nint) lines + at * 32) = theta;
        *(float*) ((nint) lines + at * 32 + 4) = rho - diag;
        *(float*) ((nint) lines + at * 32 + 8) = value;
        count = Math.Min(count + 1, LinesPerDirection);
      }
    }
    Module1.delete((void*) votes);
    return count;
  }

  /// <summary>
  /// Whether a line lies within 8 degrees and 8 pixels of theta and rho; lines either side of 0
  /// degrees are compared with rho's sign turned.
  /// </summary>
  internal static unsafe bool SameLine(LINE* line, int theta, int rho)
  {
    int otherTheta = (int) *(float*) line;
    float otherRho = *(float*) ((nint) line + 4);
    if (Math.Abs(otherTheta - theta) > 90)
      otherRho = -otherRho;
    return Module1.angDiff(otherTheta, theta) <= 8 && Math.Abs(otherRho - rho) <= 8f;
  }

  /// <summary>
  /// Crosses the four sides (top, right, bottom, left) into corners (upper-left, upper-right,
  /// lower-right, lower-left; row then column) and scores the quadrilateral: the count of points
  /// along its sides where an edge pixel's gradient is normal to the side; 0 when the
  /// quadrilateral is not convex, leaves the frame, covers under a tenth of it, or has a side
  /// supported along less than 45% of its length.
  /// </summary>
  internal static unsafe float ScoreQuad(float* grad, float* ang, int width, int height, LINE* top, LINE* right, LINE* bottom, LINE* left, DPoint* corners)
  {
    if (!Module1.CrossLines(top, left, corners) || !Module1.CrossLines(top, right, (DPoint*) ((nint) corners + 8)) || !Module1.CrossLines(bottom, right, (DPoint*) ((nint) corners + 16)) || !Module1.CrossLines(bottom, left, (DPoint*) ((nint) corners + 24)))
      return 0.0f;
    float* point = (float*) corners;
    tagPOINT* whole = stackalloc tagPOINT[4];
    for (int index = 0; index < 4; ++index)
    {
      float row = point[index * 2];
      float col = point[index * 2 + 1];
      if (row < -2f || row > height + 1 || col < -2f || col > width + 1)
        return 0.0f;
      // computeQuadArea takes x, y.
      *(int*) ((nint) whole + index * 8) = (int) col;
      *(int*) ((nint) whole + index * 8 + 4) = (int) row;
      // Convex, and taken clockwise on the screen: every turn goes the same way.
      int next = (index + 1) % 4;
      int after = (index + 2) % 4;
      double turn = (point[next * 2 + 1] - col) * (point[after * 2] - point[next * 2]) - (point[next * 2] - row) * (point[after * 2 + 1] - point[next * 2 + 1]);
      if (turn <= 0.0)
        return 0.0f;
    }
    if (Module1.computeQuadArea(whole) < 0.1 * width * height)
      return 0.0f;
    float score = 0.0f;
    LINE** side = stackalloc LINE*[4];
    side[0] = top;
    side[1] = right;
    side[2] = bottom;
    side[3] = left;
    for (int index = 0; index < 4; ++index)
    {
      int next = (index + 1) % 4;
      int normal = (int) (*(float*) side[index] + 0.5f);
      double dRow = point[next * 2] - point[index * 2];
      double dCol = point[next * 2 + 1] - point[index * 2 + 1];
      int steps = (int) Math.Sqrt(dRow * dRow + dCol * dCol);
      if (steps < 2)
        return 0.0f;
      int supported = 0;
      for (int step = 0; step <= steps; ++step)
      {
        int row = (int) Math.Round(point[index * 2] + dRow * step / steps);
        int col = (int) Math.Round(point[index * 2 + 1] + dCol * step / steps);
        bool edge = false;
        for (int r = row - 1; r <= row + 1 && !edge; ++r)
        {
          for (int c = col - 1; c <= col + 1 && !edge; ++c)
          {
            if (r >= 0 && r < height && c >= 0 && c < width && grad[r * width + c] > 0.0f)
              edge = Module1.angDiff((int) (ang[r * width + c] + 0.5f), normal) <= SideAngleTolerance;
          }
        }
        if (edge)
          ++supported;
      }
      if (supported < 0.45 * (steps + 1))
        return 0.0f;
      score += supported;
    }
    return score;
  }

  /// <summary>
  /// ScoreQuad of four sides kept together: top, right, bottom and left, 32 bytes apart.
  /// </summary>
  internal static unsafe float ScoreSides(float* grad, float* ang, int width, int height, LINE* sides, DPoint* corners)
  {
    return Module1.ScoreQuad(grad, ang, width, height, sides, (LINE*) ((nint) sides + 32), (LINE*) ((nint) sides + 64), (LINE*) ((nint) sides + 96), corners);
  }

  /// <summary>
  /// Where two lines cross, row then column, into corner; false for lines nearly parallel.
  /// </summary>
  internal static unsafe bool CrossLines(LINE* line1, LINE* line2, DPoint* corner)
  {
    double theta1 = *(float*) line1 * (Math.PI / 180.0);
    double theta2 = *(float*) line2 * (Math.PI / 180.0);
    double rho1 = *(float*) ((nint) line1 + 4);
    double rho2 = *(float*) ((nint) line2 + 4);
    double det = Math.Sin(theta2 - theta1);
    if (Math.Abs(det) < 0.1)
      return false;
    *(float*) corner = (float) ((rho1 * Math.Sin(theta2) - rho2 * Math.Sin(theta1)) / det);
    *(float*) ((nint) corner + 4) = (float) ((rho2 * Math.Cos(theta1) - rho1 * Math.Cos(theta2)) / det);
    return true;
  }

  /// <summary>
  /// Refits each side (top, right, bottom, left) to the edge pixels within 2 pixels of it between
  /// its corners, leaving the last tenth at either end, whose gradient is normal to it.
  /// </summary>
  internal static unsafe void FitSides(float* grad, float* ang, int width, int height, LINE* sides, DPoint* corners)
  {
    float* point = (float*) corners;
    MPoint* pts = (MPoint*) Module1.@new((uint) (width * height * 12));
    for (int index = 0; index < 4; ++index)
    {
      LINE* side = (LINE*) ((nint) sides + index * 32);
      int next = (index + 1) % 4;
      double theta = *(float*) side * (Math.PI / 180.0);
      double rho = *(float*) ((nint) side + 4);
      int normal = (int) (*(float*) side + 0.5f);
      double dRow = point[next * 2] - point[index * 2];
      double dCol = point[next * 2 + 1] - point[index * 2 + 1];
      double length2 = dRow * dRow + dCol * dCol;
      int count = 0;
      for (int row = 0; row < height; ++row)
      {
        for (int col = 0; col < width; ++col)
        {
          int at = row * width + col;
          if (grad[at] <= 0.0f || Math.Abs(row * Math.Cos(theta) + col * Math.Sin(theta) - rho) > 2.0)
            continue;
          double along = ((row - point[index * 2]) * dRow + (col - point[index * 2 + 1]) * dCol) / length2;
          if (along < 0.1 || along > 0.9 || Module1.angDiff((int) (ang[at] + 0.5f), normal) > SideAngleTolerance)
            continue;
          *(int*) ((nint) pts + count * 12) = row;
          *(int*) ((nint) pts + count * 12 + 4) = col;
          *(float*) ((nint) pts + count * 12 + 8) = ang[at];
          ++count;
        }
      }
      if (count >= 10)
        Module1.FitPointsToLine(pts, 0, count - 1, (float*) ((nint) side + 4), (float*) side);
    }
    Module1.delete((void*) pts);
  }
}
