/*
 * Declares the shared enumerations as plain named numbers. Most start at 1, so a default zero
 * value matches no named member. PathType and PresetType start at 0, so their default is
 * ServerAbsolute and ForegroundColor.
 */
namespace PelnoVex.Shared.Enums
{

    public enum LeagueExportType
    {
        Schedule = 1,
        Results = 2,
        Standings = 3
    };

    public enum DataSourceType
    {
        TextFile = 1,
        CsvFile = 2,
        MySqlDb = 3,
        MsSqlDb = 4,
        ExcelFile = 5
    }

    public enum FieldType
    {
        Single = 1,
        Collection = 2,
        Image = 3
    }

    public enum LeagueMappingType
    {
        Header = 1,
        Row = 2,
        GroupHeader = 3
    }

    public enum ModuleType
    {
        Titles = 1,
        Crawls = 2,
        Rolls = 3,
        Externals = 4,
        Leagues = 5
    }

    public enum PathType
    {
        ServerAbsolute = 0,
        LocalRelative = 1
    }

    public enum PhaseType
    {
        Play = 1,
        Stop = 2
    }

    public enum PresetType
    {
        /// <summary>
        /// Values run without gaps from 0 to 13, so any value in that range maps to exactly one
        /// preset.
        /// </summary>
        ForegroundColor = 0,
        BackgroundColor = 1,
        BackgroundGradient = 2,
        BackgroundImage = 3,
        BackgroundSize = 4,
        BackgroundRepeat = 5,
        Padding = 6,
        Margin = 7,
        FontSize = 8,
        TextAlign = 9,
        TextShadow = 10,
        Border = 11,
        BorderRadius = 12,
        Transform = 13
    }

    public enum AlignType
    {
        /// <summary>
        /// Top is 2 and Bottom is 1, the reverse of their listed order, so comparing or sorting
        /// values goes by these numbers, not by the order shown.
        /// </summary>
        Top = 2,
        Bottom = 1
    }

    public enum UnitType
    {
        Percent = 1,
        Pixel = 2
    }

    public enum AnimationType
    {
        FadeIn = 1,
        FadeOut = 2,
        HorizontalGrow = 3,
        VerticalGrow = 4,
        HorizontalCrawl = 5,
        VerticalCrawl = 6,
        /// <summary>
        /// Roll is listed before 7 and 8 but keeps 9, so the stored values still run 1 to 9 without
        /// gaps.
        /// </summary>
        Roll = 9,
        HorizontalShrink = 7,
        VerticalShrink = 8
    }

    /// <summary>
    /// Animations that need their own layout rules. Their numbers follow the stored animations
    /// 1 to 9, so none of those gets these rules.
    /// </summary>
    public enum TemplateAnimationType
    {
        TypeWriter = 10,
        OutSide = 11,
        SkewInvert = 12,
        SkewMarquee = 13,
        Flicker = 14
    }

    public enum DirectionType
    {
        Column = 1,
        Row = 2,
        ColumnReverse = 3,
        RowReverse = 4
    }

}
