/*
 * Holds a part's size and location. Only setting Size to a different value raises SizeChanged.
 * Location changes and the constructor's initial size raise nothing.
 */
using System;
using System.Windows;
using MineTro;
using MineTro.Gui.ViewModel.NodeParts;

class NodeBounds : INodePart
{
    private Size _size;
    public event EventHandler SizeChanged;
    private Point _location;

    public NodeBounds(Size size)
        : base()
    {
        _size = size;
        Location = new Point();
    }

    #region INodePart Members


    public Size Size
    {
        get { return _size; }
        set
        {
            if (value != _size)
            {
                _size = value;
                SizeChanged.RaiseEvent(this, new EventArgs());
            }
        }
    }

    public Point Location
    {
        get { return _location; }
        set { _location = value; }
    }
           

    #endregion
}
