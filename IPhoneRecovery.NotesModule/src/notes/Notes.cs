/*
 * Builds the protocol buffer file descriptor for three note message types when the class is first
 * used, and exposes each type's descriptor and reflection accessor table. The static constructor
 * decodes embedded descriptor bytes and passes them to the library, which builds the root
 * descriptor and then calls the assigner delegate. The assigner fills every static field in a
 * fixed order, and the message lookups depend on that order.
 */
#pragma warning disable 1591, 0612
#region Designer generated code

using pb = global::Google.ProtocolBuffers;
using pbc = global::Google.ProtocolBuffers.Collections;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
namespace notes {
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class Notes {
    #region Static variables
    /// <summary>
    /// These descriptor and accessor table fields are set only inside the assigner delegate, so
    /// they stay null until the static constructor finishes.
    /// </summary>
    internal static pbd::MessageDescriptor internal__static_notes_NoteContent__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::notes.NoteContent, global::notes.NoteContent.Builder> internal__static_notes_NoteContent__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_notes_NoteData__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::notes.NoteData, global::notes.NoteData.Builder> internal__static_notes_NoteData__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_notes_Note__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::notes.Note, global::notes.Note.Builder> internal__static_notes_Note__FieldAccessorTable;
    #endregion
    #region Extensions
    ///<summary>Container for message extensions</summary>
    public static void RegisterAllExtensions(pb::ExtensionRegistry registry) {
    }
    #endregion
    #region Static variables
    private static pbd::FileDescriptor descriptor;
    #endregion
    #region Descriptor
    /// <summary>
    /// The static constructor runs before any static member is accessed, so callers get the root
    /// that the assigner has already set.
    /// </summary>
    public static pbd::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    #endregion
    #region Descriptor construction
    static Notes() {
      // These bytes are a serialized file descriptor, stored as base64 text.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat("ChR0dXRvcmlhbC9ub3Rlcy5wcm90bxIFbm90ZXMiIAoLTm90",
          "ZUNvbnRlbnQSEQoJbm90ZVRpdGxlGAIgAigJImMKCE5vdGVEYXRhEhYKDm5v",
          "dGVBdHRyaWJ1dGUxGAEgAigFEhYKDm5vdGVBdHRyaWJ1dGUyGAIgAigFEicK",
          "C25vdGVDb250ZW50GAMgAigLMhIubm90ZXMuTm90ZUNvbnRlbnQiOQoETm90",
          "ZRIOCgZub3RlSWQYASACKAUSIQoIbm90ZURhdGEYAiACKAsyDy5ub3Rlcy5O",
          "b3RlRGF0YQ=="));
      // The assigner sets the descriptor field first because the lines after it read message types
      // through the Descriptor property.
      pbd::FileDescriptor.InternalDescriptorAssigner assigner = delegate(pbd::FileDescriptor root) {
        descriptor = root;
        // Indexes 0, 1 and 2 follow the order in which the messages are declared in the serialized
        // descriptor, so a different index would pair a table with the wrong message.
        internal__static_notes_NoteContent__Descriptor = Descriptor.MessageTypes[0];
        internal__static_notes_NoteContent__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::notes.NoteContent, global::notes.NoteContent.Builder>(
            internal__static_notes_NoteContent__Descriptor,
            new string[] { "NoteTitle", });
        internal__static_notes_NoteData__Descriptor = Descriptor.MessageTypes[1];
        internal__static_notes_NoteData__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::notes.NoteData, global::notes.NoteData.Builder>(
            internal__static_notes_NoteData__Descriptor,
            new string[] { "NoteAttribute1", "NoteAttribute2", "NoteContent", });
        internal__static_notes_Note__Descriptor = Descriptor.MessageTypes[2];
        internal__static_notes_Note__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::notes.Note, global::notes.Note.Builder>(
            internal__static_notes_Note__Descriptor,
            new string[] { "NoteId", "NoteData", });
        return null;
      };
      // The dependency array is empty, so the descriptor is built from these bytes alone.
      pbd::FileDescriptor.InternalBuildGeneratedFileFrom(descriptorData,
          new pbd::FileDescriptor[] {
          }, assigner);
    }
    #endregion
  }
}

#endregion Designer generated code
