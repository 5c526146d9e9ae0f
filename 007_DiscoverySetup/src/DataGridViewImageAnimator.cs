using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DiscoverySetup
{
    /// <summary>
    /// Plays animated images (the queue's "processing" image) shown in a grid's cells: each image
    /// is animated once it is painted, and the grid repaints as its frames change.
    /// </summary>
    public class DataGridViewImageAnimator
    {
        private readonly DataGridView _grid;
        private readonly HashSet<Image> _animated = new HashSet<Image>();

        public DataGridViewImageAnimator(DataGridView grid)
        {
            _grid = grid;
            _grid.CellPainting += Grid_CellPainting;
        }

        private void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            Image image = e.Value as Image;
            if (image == null || !ImageAnimator.CanAnimate(image))
                return;

            if (_animated.Add(image))
                ImageAnimator.Animate(image, OnFrameChanged);

            ImageAnimator.UpdateFrames(image);
        }

        private void OnFrameChanged(object sender, EventArgs e)
        {
            if (_grid.IsHandleCreated && !_grid.IsDisposed)
                _grid.BeginInvoke((MethodInvoker)(() => _grid.Invalidate()));
        }
    }
}
