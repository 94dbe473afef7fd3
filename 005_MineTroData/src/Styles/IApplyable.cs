/*
 * Lets a style check whether it fits a set of objects, then apply itself to them.
 */
using System.Collections;
using System.Collections.Generic;
using MineTro.Data.Styles;

namespace MineTro.Data.Styles {
    public interface IApplyable
    {
        bool CanApply(IEnumerable objects);
        void ApplyStyle(IEnumerable objects);
    }
}
