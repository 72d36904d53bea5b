namespace ICON_BIM_Desktop.Model
{
    /// <summary>
    /// Represents the current status of a file. Primarily used in the UIControl binding in the view.
    /// </summary>
    public enum FileStatus
    {
        /// <summary>
        /// NewFile is the zero value and so the default for any unset status.
        /// </summary>
        NewFile,
        NeedsUpdate,
        Current
    }
}
