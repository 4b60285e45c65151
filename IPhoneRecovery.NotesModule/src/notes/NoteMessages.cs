using Google.Protobuf;

namespace notes
{
    /// <summary>
    /// The notes.proto messages that a note's ZDATA holds once gunzipped (Note.noteData = 2,
    /// NoteData.noteContent = 3, NoteContent.noteTitle = 2), read with Google.Protobuf. Every field
    /// is optional; the others are skipped.
    /// </summary>
    public sealed class Note
    {
        public NoteData NoteData { get; private set; }

        public static Note ParseFrom(byte[] data)
        {
            ByteString noteData = ReadField(data, 2);
            return new Note { NoteData = noteData == null ? null : NoteData.ParseFrom(noteData.ToByteArray()) };
        }

        /// <summary>
        /// The last value of the length-delimited field fieldNumber, or null.
        /// </summary>
        internal static ByteString ReadField(byte[] data, int fieldNumber)
        {
            var input = new CodedInputStream(data);
            ByteString value = null;
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if (tag == WireFormat.MakeTag(fieldNumber, WireFormat.WireType.LengthDelimited))
                    value = input.ReadBytes();
                else
                    input.SkipLastField();
            }
            return value;
        }
    }

    public sealed class NoteData
    {
        public NoteContent NoteContent { get; private set; }

        public static NoteData ParseFrom(byte[] data)
        {
            ByteString noteContent = Note.ReadField(data, 3);
            return new NoteData { NoteContent = noteContent == null ? null : NoteContent.ParseFrom(noteContent.ToByteArray()) };
        }
    }

    public sealed class NoteContent
    {
        public string NoteTitle { get; private set; }

        public static NoteContent ParseFrom(byte[] data)
        {
            ByteString noteTitle = Note.ReadField(data, 2);
            return new NoteContent { NoteTitle = noteTitle == null ? null : noteTitle.ToStringUtf8() };
        }
    }
}
