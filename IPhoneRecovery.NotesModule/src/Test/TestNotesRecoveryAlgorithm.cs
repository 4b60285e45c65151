/*
 * Debug harness that runs note body recovery and note recovery against a fixed notes.sqlite file
 * and writes the results to the debug output. Bodies are recovered first, so that each recovered
 * note without a body can be paired with the first body whose Owner equals its NoteBodyId.
 */
using System.ComponentModel;
using System.Diagnostics;
using IPhoneRecovery.NotesModule.Services;
using IPhoneRecovery.Models.Notes;
using System.IO;

namespace IPhoneRecovery.NotesModule.Test {
    public class TestNotesRecoveryAlgorithm {
        public static string ConnectionString() {
            // This is a relative path, resolved against the current working directory.
            return ".\\Test\\notes.sqlite";
        }
        
        public static void TestNotesAlgorithm() {
            if (!File.Exists(ConnectionString())) {
                throw new FileNotFoundException(ConnectionString() + " not found");
            }

            NoteBodiesIOS9SQLiteRecovery recoveryNoteBodies = new NoteBodiesIOS9SQLiteRecovery();
            // The worker is never started here; it only fills the ref parameter that DoRecovery
            // takes.
            BackgroundWorker baseWorkerDoSyncDel = new BackgroundWorker();

            recoveryNoteBodies.DoRecovery(ConnectionString(), ref baseWorkerDoSyncDel);

            Debug.WriteLine("NoteBodies:-");
            foreach (NoteBody noteBody in recoveryNoteBodies.RecoveredFiltered) {
                Debug.WriteLine(noteBody.Content + "[" + noteBody.Owner + "]");
            }

            NotesSQLiteRecovery recoveryNotes = new NotesSQLiteRecovery();
            BackgroundWorker baseWorkerDoSyncDel2 = new BackgroundWorker();

            recoveryNotes.DoRecovery(ConnectionString(), ref baseWorkerDoSyncDel2);
            Debug.WriteLine("Notes:-");

            foreach(Note note in recoveryNotes.RecoveredFiltered) {
                //fetch note body content
                long id = note.NoteBodyId;
                if (note.NoteBody == null) {
                    // When no body has a matching Owner, the note stays without one and its
                    // Content line is skipped.
                    NoteBody body = recoveryNoteBodies.RecoveredFiltered.Find(n => n.Owner == id);
                    if (body != null) note.NoteBody = body;
                }
                // Debug.WriteLine output appears only in builds with DEBUG defined.
                Debug.WriteLine("#############################################");
                Debug.WriteLine("Title: "+note.Title);
                Debug.WriteLine("Summary: "+note.Summary);
                Debug.WriteLine("Created: "+ note.CreationDate);
                Debug.WriteLine("Modificated: "+note.ModificationDate);
                if(note.NoteBody!=null)
                    Debug.WriteLine("Content: "+note.NoteBody.Content);
                Debug.WriteLine("#############################################");

            }
        }
    }
}
