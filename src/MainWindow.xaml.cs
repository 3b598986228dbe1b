/*
 * Drives the main window's workflow. Two load buttons record the paths of a line-art PNG and a
 * colour-hint PNG. The export button reads both files, runs FillProcessor.GenerateFill, recolours
 * pixels the hint marks in near-black from their neighbours, and saves one combined fill image. A
 * second export splits any chosen PNG into one image per exact colour. Each result is reported
 * through a brief self-closing popup, and exceptions during export are caught and shown in a
 * message box.
 */
using Application = System.Windows.Application;
using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Colors = System.Windows.Media.Colors;
using Image = SixLabors.ImageSharp.Image;

using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace AutoFillApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both paths stay unset until the matching load button succeeds; the files are read only
        /// at export time, so edits made to them after loading are picked up.
        /// </summary>
        private string lineArtPath;
        private string colorHintPath;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the folder of the chosen save path is used; the image is always written there as
        /// 下塗り-000.png, whatever name is typed.
        /// </summary>
        private void ExportSeparatedButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = "保存フォルダを選んでください",
                FileName = "下塗り-000.png",
                Filter = "PNG Files (*.png)|*.png"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    string directory = Path.GetDirectoryName(saveFileDialog.FileName);

                    using var lineArt = Image.Load<Rgba32>(lineArtPath);
                    using var colorHint = Image.Load<Rgba32>(colorHintPath);

                    // MergeFillWithHint repaints every pixel the hint marks in visible near-black,
                    // so pure-black guide strokes, which blocked the fill and stayed unpainted,
                    // take a neighbouring colour.
                    using var filled = FillProcessor.GenerateFill(lineArt, colorHint);
                    using var mergedFilled = MergeFillWithHint(filled, colorHint, lineArt);

                    // 塗り分結果確認
                    int count = 0;

                    // Counts pixels with any opacity; the number is only shown in the popup and
                    // does not affect what is saved.
                    mergedFilled.ProcessPixelRows(accessor =>
                    {
                        for (int y = 0; y < accessor.Height; y++)
                        {
                            var row = accessor.GetRowSpan(y);
                            for (int x = 0; x < row.Length; x++)
                            {
                                if (row[x].A != 0)
                                    count++;
                            }
                        }
                    });

                    mergedFilled.Save(Path.Combine(directory, "下塗り-000.png"));
                    ShowStyledPopup($"塗り画像の書き出しが完了しました。\n塗られたピクセル数: {count}\n分割には別ボタンをご使用ください。");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("エラー: " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Reads and writes the same clone in row-major order, so a pixel's left and upper
        /// neighbours may already have been repainted by this loop, which lets a colour spread
        /// along a guide stroke. For example, neighbours red, red, blue and transparent give red,
        /// while four black or transparent neighbours make the pixel transparent. The hint image
        /// must be at least as large as filled.
        /// </summary>
        private static Image<Rgba32> MergeFillWithHint(Image<Rgba32> filled, Image<Rgba32> colorHint, Image<Rgba32> lineArt)
        {
            var result = filled.Clone();

            for (int y = 0; y < filled.Height; y++)
            {
                for (int x = 0; x < filled.Width; x++)
                {
                    var hint = colorHint[x, y];

                    // A fully transparent hint pixel is unhinted and keeps its filled colour.
                    if (hint.A != 0 && hint.R < 16 && hint.G < 16 && hint.B < 16)
                    {
                        Dictionary<Rgba32, int> neighbors = new Dictionary<Rgba32, int>();

                        void Try(Rgba32 px)
                        {
                            if (px.A == 0 || (px.R < 16 && px.G < 16 && px.B < 16)) return;

                            if (neighbors.ContainsKey(px))
                                neighbors[px]++;
                            else
                                neighbors[px] = 1;
                        }

                        if (x > 0) Try(result[x - 1, y]);
                        if (x < filled.Width - 1) Try(result[x + 1, y]);
                        if (y > 0) Try(result[x, y - 1]);
                        if (y < filled.Height - 1) Try(result[x, y + 1]);

                        if (neighbors.Count > 0)
                        {
                            // 最多色を適用
                            var most = neighbors.OrderByDescending(kv => kv.Value).First().Key;
                            result[x, y] = most;
                        }
                        else
                        {
                            result[x, y] = new Rgba32(0, 0, 0, 0);
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Groups the visible pixels of any chosen PNG by exact RGBA value and writes one full-size
        /// image per colour into the source file's folder, with that colour's pixels copied and all
        /// others left as created.
        /// </summary>
        private void ExportSplitFromFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "PNG Files (*.png)|*.png"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    string filePath = openFileDialog.FileName;
                    string directory = Path.GetDirectoryName(filePath);

                    using var image = Image.Load<Rgba32>(filePath);
                    var colorMap = new Dictionary<Rgba32, List<(int x, int y)>>();

                    image.ProcessPixelRows(accessor =>
                    {
                        for (int y = 0; y < accessor.Height; y++)
                        {
                            var row = accessor.GetRowSpan(y);
                            for (int x = 0; x < row.Length; x++)
                            {
                                var color = row[x];
                                if (color.A == 0) continue;

                                if (!colorMap.ContainsKey(color))
                                    colorMap[color] = new List<(int, int)>();

                                colorMap[color].Add((x, y));
                            }
                        }
                    });

                    // Numbering starts at 001, so these names differ from the 000 name used by the
                    // combined fill export; file order follows the order colorMap enumerates its
                    // colours.
                    int index = 1;
                    foreach (var kvp in colorMap)
                    {
                        // Each output is disposed at the end of its loop pass, so only one extra
                        // full-size image is held at a time.
                        using var output = new Image<Rgba32>(image.Width, image.Height);
                        foreach (var (x, y) in kvp.Value)
                        {
                            output[x, y] = kvp.Key;
                        }

                        string filename = Path.Combine(directory, $"下塗り-{index:D3}.png");
                        output.Save(filename);
                        index++;
                    }

                    ShowStyledPopup("色分割画像の保存が完了しました。");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("エラー: " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Only records the path; nothing is read or checked until an export runs.
        /// </summary>
        private void LoadLineArtButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "PNG Files (*.png)|*.png"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                lineArtPath = openFileDialog.FileName;
                ShowStyledPopup($"線画を読み込みました。\n{lineArtPath}");
            }
        }

        /// <summary>
        /// Works like the line-art loader, but for the colour-hint file.
        /// </summary>
        private void LoadColorHintButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "PNG Files (*.png)|*.png"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                colorHintPath = openFileDialog.FileName;
                ShowStyledPopup($"色指定画像を読み込みました。\n{colorHintPath}");
            }
        }

        /// <summary>
        /// ShowDialog blocks input to this window until the help window is closed.
        /// </summary>
        private void HowToUseButton_Click(object sender, RoutedEventArgs e)
        {
            var helpWindow = new HowToUseWindow
            {
                Owner = this
            };
            helpWindow.ShowDialog();
        }

        //　ポップアップ処理
        private void ShowStyledPopup(string message)
        {
            // Builds a borderless, transparent, topmost window centred over this one, so only the
            // rounded brown border and its light text are visible; it is shown modelessly, so the
            // caller continues at once.
            Window popup = new Window
            {
                Width = 300,
                Height = 100,
                Background = Brushes.Transparent,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Topmost = true,
                Owner = this,
                ShowInTaskbar = false
            };

            var border = new Border
            {
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5C4033"))
            };

            var textBlock = new TextBlock
            {
                Text = message,
                FontSize = 14,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF5E1")),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(20),
                TextAlignment = TextAlignment.Center
            };

            border.Child = textBlock;
            popup.Content = border;

            // 一定時間後に自動で閉じる
            popup.Loaded += async (s, e) =>
            {
                // Timing starts from Loaded, so the popup stays about one second after it appears,
                // and a second popup opened meanwhile gets its own timer.
                await Task.Delay(1000);
                popup.Close();
            };

            popup.Show();
        }

    }
}
