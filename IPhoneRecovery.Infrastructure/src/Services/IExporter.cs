/*
 * Collects output cell by cell and row by row; Export then takes a path and returns a string.
 */
namespace IPhoneRecovery.Infrastructure.Services
{
    public interface IExporter
    {
        void AddColumn(string value);
        void AddLineBreak();
        string Export(string exportPath);
    }
}
