namespace IPhoneRecovery.ApplicationSettings.Common
{
    public interface IListViewModel
    {
        /// <summary>"all" or "deleted", optionally followed by "+" and the search text.</summary>
        string Filter { get; set; }

        /// <summary>The "deleted items only" toggle.</summary>
        bool IsToggleOn { get; set; }
    }
}
