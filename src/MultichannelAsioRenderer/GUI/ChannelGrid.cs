using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MultichannelAsioRenderer.GUI
{
    /// <summary>
    /// The channel mapping as a grid of check boxes: a row for each output channel, a column for
    /// each input channel, named by its speaker position. GridChanged is raised when the user changes
    /// a box, not when the map is set.
    /// </summary>
    public class ChannelGrid : DataGridView
    {
        public delegate void OnChanged(object sender, EventArgs e);
        public event OnChanged GridChanged;

        private int inputChannelCount;
        private int outputChannelCount;
        private List<DirectShow.SPEAKER> channelNames;
        private bool settingMap;

        public ChannelGrid()
        {
            CurrentCellDirtyStateChanged += delegate
            {
                if (IsCurrentCellDirty)
                {
                    CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };
            // Mono's grid does not report a clicked box as dirty, so a click ends the edit itself.
            CellContentClick += delegate { EndEdit(); };
            CellValueChanged += delegate(object sender, DataGridViewCellEventArgs e)
            {
                if (!settingMap && e.RowIndex >= 0 && GridChanged != null)
                {
                    GridChanged(this, EventArgs.Empty);
                }
            };
        }

        public int InputChannelCount
        {
            get { return inputChannelCount; }
            set { inputChannelCount = value; }
        }

        public int OutputChannelCount
        {
            get { return outputChannelCount; }
            set { outputChannelCount = value; }
        }

        public List<DirectShow.SPEAKER> ChannelNames
        {
            get { return channelNames; }
            set { channelNames = value; }
        }

        /// <summary>Output channel to the input channels checked for it; outputs with none have no key.</summary>
        public ConcurrentDictionary<int, List<int>> getChannelMap()
        {
            var map = new ConcurrentDictionary<int, List<int>>();
            for (int o = 0; o < Rows.Count; o++)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (true.Equals(Rows[o].Cells[i].Value))
                    {
                        map.GetOrAdd(o, new List<int>()).Add(i);
                    }
                }
            }
            return map;
        }

        /// <summary>Lays the grid out for the current channel counts and names and checks the mapped boxes.</summary>
        public void setChannelMap(ConcurrentDictionary<int, List<int>> map)
        {
            settingMap = true;
            try
            {
                LayOut();
                for (int o = 0; o < Rows.Count; o++)
                {
                    List<int> inputs;
                    if (map == null || !map.TryGetValue(o, out inputs))
                    {
                        inputs = null;
                    }
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        bool mapped = inputs != null && inputs.Contains(i);
                        if (!mapped.Equals(Rows[o].Cells[i].Value))
                        {
                            Rows[o].Cells[i].Value = mapped;
                        }
                    }
                }
            }
            finally
            {
                settingMap = false;
            }
        }

        private void LayOut()
        {
            if (Columns.Count != inputChannelCount)
            {
                Rows.Clear();
                Columns.Clear();
                for (int i = 0; i < inputChannelCount; i++)
                {
                    Columns.Add(new DataGridViewCheckBoxColumn { SortMode = DataGridViewColumnSortMode.NotSortable });
                }
            }
            for (int i = 0; i < Columns.Count; i++)
            {
                string name = (i + 1).ToString();
                if (channelNames != null && channelNames.Count > i)
                {
                    name = channelNames[i].ToText() + " (" + (i + 1) + ")";
                }
                Columns[i].HeaderText = name;
            }
            if (Columns.Count == 0)
            {
                return;
            }
            while (Rows.Count > outputChannelCount)
            {
                Rows.RemoveAt(Rows.Count - 1);
            }
            while (Rows.Count < outputChannelCount)
            {
                int row = Rows.Add();
                Rows[row].HeaderCell.Value = (row + 1).ToString();
            }
        }
    }
}
