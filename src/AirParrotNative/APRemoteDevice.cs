namespace AirParrotNative
{
    // A paired remote-control app, read from the dictionary the controller keeps it in.
    public class APRemoteDevice
    {
        internal unsafe APRemoteDevice(_SQDictionary* remote)
        {
            Name = Module1.dbt((_SQString*)Module1.SQDictionaryObjectForKey(remote, Module1.dbv("name")));
            int.TryParse(Module1.dbt((_SQString*)Module1.SQDictionaryObjectForKey(remote, Module1.dbv("id"))), out int id);
            Id = id;
        }

        public string Name { get; }
        public int Id { get; }
    }
}
