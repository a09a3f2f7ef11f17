/*
 * Declares an interface whose implementers expose a Guid identifier through BarId.
 */
using System;

namespace MitaRex.GUI
{
    public interface INorvirenDockerPlugIn
    {
        Guid BarId { get; }
    }
}
