/*
 * Holds layout data for one line: its text, a list of rectangles exposed as CharacterBounds, a
 * list of highlight geometries, and the run objects it was built from. The constructor starts both
 * lists empty and only this class can replace them, so anything that fills them adds to the list
 * instances the getters return.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

internal class LineLayout
{
    public String LineText
    {
        get
        {
            return _text;
        }
        private set
        {
            _text = value;
        }
    }

    public List<Rect> CharacterBounds
    {
        get
        {
            return _rectangles;
        }
        private set
        {
            _rectangles = value;
        }
    }

    public List<Geometry> Highlights
    {
        get
        {
            return _geometries;
        }
        private set
        {
            _geometries = value;
        }
    }

    public IEnumerable<Object> Runs
    {
        get
        {
            return _highlightObjects;
        }
        private set
        {
            _highlightObjects = value;
        }
    }

    public LineLayout(IEnumerable<Object> objects, String text)
    {
        _rectangles = new List<Rect>();
        _geometries = new List<Geometry>();
        // The run sequence is stored by reference and not copied, so later changes to the source
        // collection show through Runs.
        _highlightObjects = objects;
        _text = text;
    }

    private String _text;
    private List<Rect> _rectangles;
    private List<Geometry> _geometries;
    private IEnumerable<Object> _highlightObjects;
}
