/*
 * Colours enclosed regions of line art from a colour-hint image. Each hint colour that appears
 * often enough seeds a four-way flood fill that spreads until it meets a near-black line pixel, an
 * opaque pure-black hint pixel or the image edge. One visited grid is shared by every fill, so
 * each pixel joins at most one region. Regions touching the outermost row or column stay
 * unpainted, and enclosed regions get the hint colour most common inside them.
 */
using System.Collections.Generic;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp;
using System.Linq;
using SixLabors.ImageSharp.Processing;

namespace AutoFillApp
{
    public static class FillProcessor
    {
        /// <summary>
        /// Exact opaque black in the hint image acts as a drawn-in wall for the fill and is never
        /// picked as a fill colour.
        /// </summary>
        private static readonly Rgba32 GuideColor = new Rgba32(0, 0, 0, 255); // ガイドカラー（黒）

        /// <summary>
        /// Both images are indexed with the line art's coordinates, so the hint image must be at
        /// least as large. Pixels outside every painted region keep the value they had when result
        /// was created.
        /// </summary>
        public static Image<Rgba32> GenerateFill(Image<Rgba32> lineArt, Image<Rgba32> colorHint)
        {
            int width = lineArt.Width;
            int height = lineArt.Height;
            Image<Rgba32> result = new Image<Rgba32>(width, height);
            bool[,] visited = new bool[width, height];

            var hintColors = GetUniqueColors(colorHint);

            foreach (var color in hintColors)
            {
                foreach (var point in GetPointsWithColor(colorHint, color))
                {
                    // A seed already taken by an earlier fill, of this or any other hint colour,
                    // is skipped, so each region is filled once.
                    if (visited[point.x, point.y]) continue;

                    // A seed that is itself a barrier yields an empty list, which IsClosedRegion
                    // accepts, but the colour count below then stays empty and nothing is painted.
                    var filled = FloodFill(lineArt, colorHint, visited, point.x, point.y);
                    if (IsClosedRegion(filled, width, height))
                    {
                        // フラッドフィル領域内での最多色を適用（黒・透明・ガイドカラー除く）
                        var colorCount = new Dictionary<Rgba32, int>();
                        foreach (var (x, y) in filled)
                        {
                            var px = colorHint[x, y];
                            if (px.A == 0 || IsApproximatelyBlack(px) || px.Equals(GuideColor))
                                continue;

                            if (colorCount.ContainsKey(px))
                                colorCount[px]++;
                            else
                                colorCount[px] = 1;
                        }

                        if (colorCount.Count == 0)
                            continue; // 適切な色がない場合は塗らない（安全策）

                        // For example, 40 red and 3 blue hint pixels inside one region paint the
                        // whole region red, blue strokes included.
                        Rgba32 majorityColor = colorCount.OrderByDescending(kv => kv.Value).First().Key;

                        foreach (var (x, y) in filled)
                        {
                            result[x, y] = majorityColor;
                        }
                    }
                }
            }

            return result;
        }

        private static List<(int x, int y)> FloodFill(Image<Rgba32> lineArt, Image<Rgba32> colorHint, bool[,] visited, int x, int y)
        {
            int width = lineArt.Width;
            int height = lineArt.Height;
            Queue<(int x, int y)> queue = new Queue<(int x, int y)>();
            List<(int x, int y)> filled = new List<(int x, int y)>();

            queue.Enqueue((x, y));

            while (queue.Count > 0)
            {
                var (cx, cy) = queue.Dequeue();
                if (cx < 0 || cy < 0 || cx >= width || cy >= height || visited[cx, cy])
                    continue;

                if (IsBarrier(lineArt, colorHint, cx, cy))
                    continue;

                // Marking on dequeue lets a pixel be queued several times, but the visited check
                // above drops the repeats.
                visited[cx, cy] = true;
                filled.Add((cx, cy));

                queue.Enqueue((cx + 1, cy));
                queue.Enqueue((cx - 1, cy));
                queue.Enqueue((cx, cy + 1));
                queue.Enqueue((cx, cy - 1));
            }

            return filled;
        }

        /// <summary>
        /// A region counts as open if any pixel lies on the first or last row or column; an empty
        /// list counts as closed.
        /// </summary>
        private static bool IsClosedRegion(List<(int x, int y)> filled, int width, int height)
        {
            foreach (var (x, y) in filled)
            {
                if (x <= 0 || x >= width - 1 || y <= 0 || y >= height - 1)
                    return false;
            }
            return true;
        }

        private static bool IsApproximatelyBlack(Rgba32 pixel)
        {
            // Alpha plays no part: (15,15,15) is black at any opacity, and (16,0,0) is not.
            return pixel.R < 16 && pixel.G < 16 && pixel.B < 16;
        }

        private static bool IsBarrier(Image<Rgba32> lineArt, Image<Rgba32> colorHint, int x, int y)
        {
            if (x < 0 || y < 0 || x >= lineArt.Width || y >= lineArt.Height)
                return true;

            bool blackLine = IsApproximatelyBlack(lineArt[x, y]);
            bool guideColorBarrier = colorHint[x, y].Equals(GuideColor);
            return blackLine || guideColorBarrier;
        }

        /// <summary>
        /// Counts every visible, non-black hint colour and keeps those with at least ten pixels; a
        /// colour drawn with nine pixels is dropped unless every colour falls below ten, in which
        /// case all are kept.
        /// </summary>
        private static List<Rgba32> GetUniqueColors(Image<Rgba32> image)
        {
            var counts = new Dictionary<Rgba32, int>();
            image.ProcessPixelRows(accessor =>
            {
                for (int y = 0; y < accessor.Height; y++)
                {
                    var row = accessor.GetRowSpan(y);
                    for (int x = 0; x < row.Length; x++)
                    {
                        var color = row[x];
                        if (color.A == 0 || IsApproximatelyBlack(color) || color.Equals(GuideColor))
                            continue;

                        if (counts.ContainsKey(color))
                            counts[color]++;
                        else
                            counts[color] = 1;
                    }
                }
            });

            // 誤検知防止のため、ある程度の出現数があるものだけ返す
            var result = counts
                .Where(kv => kv.Value >= 10) // 閾値
                .Select(kv => kv.Key)
                .ToList();

            // もし条件で全て除外されて空になったら fallback で全色返す
            if (result.Count == 0)
            {
                result = counts.Keys.ToList();
            }

            return result;
        }
        /// <summary>
        /// Yields lazily in row-major order, and matching is exact on all four channels.
        /// </summary>
        private static IEnumerable<(int x, int y)> GetPointsWithColor(Image<Rgba32> image, Rgba32 color)
        {
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    if (image[x, y].Equals(color))
                    {
                        yield return (x, y);
                    }
                }
            }
        }
    }
}
