/*
 * Callback taking a file path and the name of a branch to select.
 */
namespace MineTro.GUI {
    public delegate void OpenMindMap(string file, string branchToSelect);
}
