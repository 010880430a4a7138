// Stand-in for spine-csharp's Event and EventData: a named event keyed in an animation.
namespace Spine
{
    public class EventData
    {
        internal string name;

        public EventData(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Only time and data; spine-csharp's Event also carries int, float and string values.
    /// </summary>
    public class Event
    {
        private readonly EventData data;

        public Event(float time, EventData data)
        {
            Time = time;
            this.data = data;
        }

        public EventData Data
        {
            get { return data; }
        }

        public float Time { get; private set; }

        public override string ToString()
        {
            return data.name;
        }
    }
}
