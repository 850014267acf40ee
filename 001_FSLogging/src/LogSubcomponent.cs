namespace FSLogging
{
    /// <summary>
    /// A named part of a product that logs through its owning component.
    /// </summary>
    public class LogSubcomponent
    {
        public LogSubcomponent(LogComponent component, int id, string name)
        {
            Component = component;
            Id = id;
            Name = name;
        }

        public LogComponent Component { get; private set; }

        public int Id { get; private set; }

        public string Name { get; private set; }
    }
}
