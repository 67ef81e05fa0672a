/// <summary>
/// State shared across the app: whether a write to the hardware is in flight, and the latest
/// levels of its input and output real-time analyzers, 30 bands of a byte each.
/// </summary>
public class Persister
{
    public class RTA
    {
        public byte[] rtaData = new byte[30];
    }

    private static Persister _instance = new Persister();

    public static Persister instance
    {
        get
        {
            return _instance;
        }
    }

    public bool txInProgress;
    public RTA inputRTA = new RTA();
    public RTA outputRTA = new RTA();
}
