/*
 * Models a connector from a start point to an end point that yields polygons, with write-only
 * inputs for the parent node, the end side and an optional end direction.
 */
using System.Collections.Generic;
using System.Windows;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.Gui.ViewModel.Connectors
{
    public interface IConnectorModel
    {

        Point StartPoint { get; set; }

        Point EndPoint { get; set; }

        IEnumerable<Polygon> GetPolygons();

        TopicNode ParentTopicNode { set; }

        ConnectionPoints EndConnectionPointId { set; }

        Vector? PerferEndVector { set; }
    }
}
