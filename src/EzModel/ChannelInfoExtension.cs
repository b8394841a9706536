namespace EzModel.Data.Entity
{
    /// <summary>
    /// What a booking channel tells about a reservation, stored as the XML of class a, e.g.
    /// "&lt;a&gt;&lt;Creation&gt;2026-05-01T10:00:00&lt;/Creation&gt;&lt;TimeStamp&gt;2026-05-02T08:30:00&lt;/TimeStamp&gt;&lt;/a&gt;".
    /// </summary>
    public class ChannelInfoExtension
    {
        public a Container;

        public string Creation
        {
            get { return Container == null ? null : Container.Creation; }
        }

        public string TimeStamp
        {
            get { return Container == null ? null : Container.TimeStamp; }
        }
    }

    public class a
    {
        public string Creation;
        public string TimeStamp;
    }
}
