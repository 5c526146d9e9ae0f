using System;

namespace galsaRio.Logic
{
    /// <summary>
    /// The hours of one day of the week (1 to 7) within which activity is not anomalous. Status tells what
    /// saving the row does: 0 nothing, 1 insert, 2 update.
    /// </summary>
    public class AADHoursClass
    {
        public int dayofweek { get; set; }
        public short active { get; set; }
        public TimeSpan starttime { get; set; }
        public TimeSpan endtime { get; set; }
        public int status { get; set; }
    }
}
