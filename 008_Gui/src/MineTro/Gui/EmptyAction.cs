/*
 * Delegate types: a parameterless callback and a single-value converter.
 */
namespace MineTro.GUI {
    public delegate void EmptyAction();
    public delegate OUT Translator<IN, OUT>(IN value);
}
