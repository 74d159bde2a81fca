namespace XNaN.Screens.Net {
    /// <summary>
    /// Status des Ladevorgangs im Netzwerkspiel
    /// </summary>
    public enum XNaNNetLoadState {
        LoadStart,
        Synchronize,

        /// <summary>
        /// Numbering jumps to 200, so Start is 201 and 2 to 199 are unused.
        /// </summary>
        WaitingForOther = 200,
        Start
    }
}
