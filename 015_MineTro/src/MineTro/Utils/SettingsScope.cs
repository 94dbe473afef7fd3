namespace MineTro.Utils {

    /// <summary>
    /// Represents scopes of settings.
    /// </summary>
    public enum SettingsScope {

        /// <summary>
        /// The application.
        /// </summary>
        Application = 0,

        /// <summary>
        /// The application and the assembly.
        /// </summary>
        AppAndAssembly = 1,

        /// <summary>
        /// The assembly.
        /// </summary>
        Assembly = 2
    }
}
