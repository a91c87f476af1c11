/*
 * Empty class with a parameterless constructor and no state.
 */
using FSiOSvr;

namespace FSiOSvr
{
    class BasePanelModel
    {
        public BasePanelModel() { }
    }
}
