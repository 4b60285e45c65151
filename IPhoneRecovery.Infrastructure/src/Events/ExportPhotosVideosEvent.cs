/*
 * Prism aggregator event whose payload is an instance of this class, carrying the photo and video
 * choices, the target folder and a ticked-only flag.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    public class ExportPhotosVideosEvent : CompositePresentationEvent<ExportPhotosVideosEvent>
    {
        public bool IsPhotosExport { get; set; }      
        public bool IsVideosExport { get; set; }
        public string ExportDirectoryFullname { get; set; }
        public bool OnlyTicked { get; set; }
    }
}
