// Stand-in for LearnWPF.Effects.GrayScaleEffect. The library's compiled pixel shader is not
// available, and without a pixel shader a ShaderEffect draws the element unchanged, so a slide
// marked with this effect keeps its colours.
using System.Windows.Media.Effects;

namespace LearnWPF.Effects
{
    public class GrayScaleEffect : ShaderEffect
    {
    }
}
