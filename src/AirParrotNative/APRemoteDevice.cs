using Zaltefen;

namespace AirParrotNative
{
    // A paired remote-control app, read from the dictionary the controller keeps it in.
    public class APRemoteDevice
    {
        internal unsafe APRemoteDevice(_SQDictionary* remote)
        {
            Name = CLRConverters.SQStringToCLRString((_SQString*)Module1.SQDictionaryObjectForKey(remote, CLRConverters.CLRStringToSQString("name")));
            int.TryParse(CLRConverters.SQStringToCLRString((_SQString*)Module1.SQDictionaryObjectForKey(remote, CLRConverters.CLRStringToSQString("id"))), out int id);
            Id = id;
        }

        public string Name { get; }
        public int Id { get; }
    }
}
