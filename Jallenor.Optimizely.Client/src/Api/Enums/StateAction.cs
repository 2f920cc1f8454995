namespace Jallenor.Optimizely.Client.Api.Enums
{
    /// <summary>
    /// State changes that may be performed on an experiment, it represents the transition from the old state to the new state.
    /// </summary>
    public enum StateAction
    {
        /// <summary>
        /// None is the default and means no action parameter is sent.
        /// </summary>
        None = 0,
        Publish = 1,
        Start = 2,
        Resume = 3,
        Pause = 4,
        Unarchive = 5
    }
}
