namespace PelnoVex.Shared.Entities
{
    /// <summary>
    /// One row of a league table, filled by the query in standings.txt. Not a table: the query's
    /// columns are named as these properties, and SQLite returns its numbers as Int64.
    /// </summary>
    public class Standing
    {
        public long Rank { get; set; }
        public string ClubName { get; set; }
        public string ClubLogo { get; set; }
        public long Matches { get; set; }
        public long Wins { get; set; }
        public long Ties { get; set; }
        public long Losses { get; set; }
        public string Score { get; set; }
        public long ScoreDiff { get; set; }
        public long Points { get; set; }
    }
}
