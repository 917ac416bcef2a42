/*
 * Holds global grid settings and the legend that maps field values to colours. ZennoRenLegend
 * reads its ranges and smoothness from ConfigBus on every access, under keys that can be changed,
 * with defaults from LegendDefaultSettings, and builds colour tables and level labels from them.
 */
using telrara.Buses;
using telrara.Data;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses.ConfigBusBuffers;
using devDept.Graphics;
using Color = System.Drawing.Color;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace zennoren.BaseClasses.Graphic
{
    public class CGraphicSettings
    {
        /// <summary>
        /// Показывать линии сетки
        /// </summary>
        public static bool SnapToGrid = true;

        /// <summary>
        /// Автоматически определять размер шага сетки
        /// </summary>
        public static bool GridAuto = false;

        /// <summary>
        /// Ручной размер шага сетки
        /// </summary>
        public static double GridStep = 5;
    }

    public class ZennoRenLegend
    {
        public string Title = "Title";
        public string Subtitle = "Subtitle";
        public bool Visible = false;
        /// <summary>
        /// Changing these keys makes the legend read other ConfigBus entries; nothing is cached.
        /// </summary>
        public string LegendRanges_key = "DangerLegendRanges";
        public string IsSmooth_key = "IsDangerLegendSmooth";

        public Func<double, double> ValueConverter;
        /// <summary>
        /// Keeps at most one decimal: 12.34 becomes 12.3 and 5 stays 5.
        /// </summary>
        public Func<double, string> LevelToStringConverter = level => level.ToString("0.#");

        public LegendRangesList LegendRanges => ConfigBus.getParameter(LegendRanges_key, LegendDefaultSettings.GetLegendRangesByName(LegendRanges_key));
        public bool IsSmooth => ConfigBus.getParameter(IsSmooth_key, LegendDefaultSettings.GetLegendSmoothByName(IsSmooth_key));

        /// <summary> The legend colours as ARGB ints (no WPF type: the fields are drawn by the calculations, also under Mono). </summary>
        public int[] GetMediaColorTable()
        {
            // A smooth legend uses one colour per range; otherwise Utils.GetColorTable builds the
            // table.
            return IsSmooth ?
                    LegendRanges.Select(r => r.Argb).ToArray() :
                    Utils.GetColorTable(LegendRanges).ToArray();
        }

        public System.Drawing.Color[] GetDrawingColorTable(int alpha)
        {
            var colors = GetMediaColorTable();
            // Every colour gets the same alpha, replacing its own.
            return colors.Select(c => System.Drawing.Color.FromArgb(alpha, System.Drawing.Color.FromArgb(c))).ToArray();
        }

        public string GetFormattedLevelString(int ind)
        {
            // ind indexes LegendRanges directly and must be below its count.
            var levelValue = LegendRanges[ind].MaxLevel;
            return LevelToStringConverter(levelValue);
        }

    }
}
