namespace CaldaRel.Undo
{
    // Délégués
    /// <summary>
    /// Update visibility of the undo and redo button
    /// </summary>
    public delegate void dgUpdateUndoButtons();
}
