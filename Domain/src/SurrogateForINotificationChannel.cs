namespace Domain
{
    using Akka.Interfaced;
    using ProtoBuf;

    /// <summary>
    /// A notification channel does not travel: it is written empty and read back as null.
    /// </summary>
    [ProtoContract]
    public class SurrogateForINotificationChannel
    {
        [ProtoConverter]
        public static SurrogateForINotificationChannel Convert(INotificationChannel value)
        {
            if (value == null)
                return null;

            return new SurrogateForINotificationChannel();
        }

        [ProtoConverter]
        public static INotificationChannel Convert(SurrogateForINotificationChannel value)
        {
            return null;
        }
    }
}
