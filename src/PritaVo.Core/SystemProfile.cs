using System.Collections.Generic;
using System.Linq;

namespace PritaVo.Core;

/// <summary>
/// The components found for the current user, in the order they were sized.
/// </summary>
public class SystemProfile
{
    public List<Component> Components { get; } = new List<Component>();

    public Component ComponentWithID(int id)
    {
        return Components.FirstOrDefault(component => component.Id == id);
    }
}
