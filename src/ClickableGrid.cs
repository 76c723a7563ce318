/*
 * Shows a grid of checkboxes that maps input channels, one per column, to output channels, one per
 * row, and reads or writes that mapping as a dictionary. Initialize rebuilds the whole grid from
 * InputChannelCount, OutputChannelCount and ChannelNames, so these must be set before it or
 * setChannelMap runs. Row 0 holds a spanning header, row 1 the input labels, column 0 the output
 * numbers, and each checkbox sits at row j+1, column i. getChannelMap and setChannelMap both use
 * this layout. The nested controller turns every cell value change into a GridChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DirectShow;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using CheckBox = SourceGrid.Cells.CheckBox;
using ColumnHeader = SourceGrid.Cells.ColumnHeader;
using View = SourceGrid.Cells.Views;

public class ClickableGrid : SourceGrid.Grid
{
    public delegate void OnChanged(object sender, EventArgs e);
    /// <summary>
    /// Raised by ValueChangedEvent whenever any cell's value changes, including each checkbox
    /// click.
    /// </summary>
    public event OnChanged GridChanged;
    private ValueChangedEvent valueChangedController;
    private List<DirectShow.SPEAKER> channelNames;
    public int OutputChannelCount
    {
        get { return outputChannelCount; }
        set { outputChannelCount = value; }
    }

    private int inputChannelCount;
    private int outputChannelCount;

    public int InputChannelCount
    {
        get { return inputChannelCount; }
        set { inputChannelCount = value; }
    }

    public List<DirectShow.SPEAKER> ChannelNames
    {
        get { return channelNames; }
        set { channelNames = value; }
    }

    private System.ComponentModel.IContainer components = null;

    readonly Dictionary<int, List<int>> mapping = new Dictionary<int, List<int>>();

    public ClickableGrid()
    {
        // The controller is added before the grid is built, so every cell created later reports
        // its value changes through it.
        valueChangedController = new ValueChangedEvent(this);
        Controller.AddController(valueChangedController);
        InitializeComponent();
        Initialize();
    }

    /// <summary>
    /// Returns zero-based output index to the zero-based input indices checked for it, e.g. a
    /// checked box at row 3, column 2 gives j=2, i=2 and so {1: [1]}. Outputs with no checked box
    /// get no key. The cast expects every cell in the current counts' range to be a CheckBox, as
    /// Initialize and setChannelMap leave them.
    /// </summary>
    public Dictionary<int, List<int>> getChannelMap()
    {
        var map = new Dictionary<int, List<int>>();
        for (int i = 1; i <= InputChannelCount; i++)
        {
            for (int j = 1; j <= OutputChannelCount; j++)
            {
                if (((CheckBox)GetCell(j + 1 , i)).Checked == true)
                {
                    if (!map.ContainsKey(j - 1))
                    {
                        map.Add(j-1, new List<int>());
                    }
                    if (map[j-1] == null)
                    {
                        map[j -1] = new List<int>();
                    }
                    map[j-1].Add(i-1);
                }
            }
        }

        return map;
    }

    /// <summary>
    /// Takes the same shape getChannelMap returns. It first rebuilds the grid, then sets every
    /// checkbox from the dictionary. Keys or inputs beyond the current counts are ignored.
    /// </summary>
    public void setChannelMap(Dictionary<int, List<int>> mapping)
    {
        // Off the UI thread the whole update is posted, so the cells are set after the rebuild.
        if (InvokeRequired)
        {
            BeginInvoke(new MethodInvoker(delegate { setChannelMap(mapping); }));
            return;
        }
        // Called on the UI thread here, so the rebuild finishes before the loop below writes the
        // cells.
        Initialize();

        for (int i = 1; i <= InputChannelCount; i++)
        {
            for (int j = 1; j <= OutputChannelCount; j++)
            {
                if (mapping.ContainsKey(j - 1) && mapping[j-1].Contains(i-1))
                {
                    SetCell(j + 1, i, new CheckBox(null, true));
                }
                else
                {
                    SetCell(j + 1, i, new CheckBox(null, false));
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds all rows and columns from scratch, so any checked state is lost. Off the UI thread
    /// it posts itself unless the control is already disposed.
    /// </summary>
    private void Initialize()
    {
        if (InvokeRequired)
        { 
            if (IsDisposed)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(delegate
            {
                Initialize();
            }));
            return;
        }

        ForeColor = Color.White;
        BackColor = Color.White;

        Rows.Clear();
        Columns.Clear();

        // Two extra rows for the header and input labels, and two extra columns. For example, 2
        // outputs and 6 inputs give 4 rows and 8 columns.
        Redim(outputChannelCount+ 2, inputChannelCount + 2);

        // The two header rows and the output-number column stay in place while the grid scrolls.
        FixedRows = 2;
        FixedColumns = 1;

        ColumnHeader header = new ColumnHeader("Input Channels");
        // Spans column 0 plus every input column.
        header.ColumnSpan = InputChannelCount + 1;
        header.View.TextAlignment = DevAge.Drawing.ContentAlignment.TopCenter;
        header.AutomaticSortEnabled = false;
        SetCell(0, 0, header);

        SetCell(1, 0, new RowHeader("Output Channels"));

        for (int j = 1; j <= OutputChannelCount; j++)
        {
            RowHeader rh = new RowHeader(j);

            SetCell(j + 1, 0, rh);
            GetCell(j + 1, 0).View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleRight;
        }

        for (int i = 1; i <= InputChannelCount; i++)
        {
            string ins = i.ToString();
            // With a name for this input, the label is its ToText value followed by the 1-based
            // number in brackets. A shorter or null list falls back to the bare number.
            if (channelNames != null && channelNames.Count >= i)
            {
                ins = channelNames[i - 1].ToText() + " (" + i + ")";
            }
            RowHeader ch = new RowHeader(ins);

            SetCell(1, i, ch);
            GetCell(1, i).View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;
        }

        for (int i = 1; i <= InputChannelCount; i++)
        {
            for (int j = 1; j <= OutputChannelCount; j++)
            {
                // Every box starts unchecked. setChannelMap overwrites them afterwards.
                Cell cell = new CheckBox(null, false);
                SetCell(j + 1, i, cell);
            }
        }

        AutoSizeCells();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClickableGrid));
        this.SuspendLayout();
        // 
        // ClickableGrid
        // 
        this.Name = "ClickableGrid";
        this.ResumeLayout(false);

    }

    /// <summary>
    /// Connects SourceGrid's value-change callback to the owning grid's GridChanged event.
    /// </summary>
    public class ValueChangedEvent : SourceGrid.Cells.Controllers.ControllerBase
    {
        private ClickableGrid grid;
        public ValueChangedEvent(ClickableGrid g)
        {
            grid = g;
        }

        public override void OnValueChanged(SourceGrid.CellContext sender, EventArgs e)
        {
            base.OnValueChanged(sender, e);
            grid.GridChanged(grid, e);
        }
    }
}
