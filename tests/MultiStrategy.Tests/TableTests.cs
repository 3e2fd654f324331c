/*
 * Drives the settings grid of Form1 directly: rows are saved to a file and loaded back, new rows
 * receive default flags, and the Delete key removes the current row. Protected grid handlers are
 * invoked by reflection so no user input is needed.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MultiStrategy.Tests
{
    public class TableTests
    {
        /// <summary>
        /// A full row of 25 cells; cells 1 to 3 match the defaults a new row receives.
        /// </summary>
        static readonly string[] Row = { "BTCUSDT", "False", "True", "True", "1m", "20", "PriceChannel_Up", "0", "0", "0", "10", "No", "0", "0", "0", "2", "5", "0", "NoOrders", "0", "0", "0", "1", "0.01", "10" };

        [Fact]
        public void SavedTableLoadsBack()
        {
            using (var form = new Form1())
            {
                form.Set("symbolsAll", new List<string> { "BTCUSDT", "ETHUSDT" });
                var grid = form.Get<DataGridView>("dataGridView1");
                grid.Rows.Add(Row);
                var other = (string[])Row.Clone(); other[0] = "ETHUSDT"; other[23] = "0.5";
                grid.Rows.Add(other);
                string file = Path.GetTempFileName();
                form.Call("SaveTable", file);
                // Each row is saved as its cells joined by '#', with a trailing '#'.
                Assert.Equal(string.Join("#", Row) + "#", File.ReadAllLines(file)[0]);

                grid.Rows.Clear();
                form.Call("LoadTable", file);
                // The placeholder new row shown when users may add rows is not counted.
                Assert.Equal(2, grid.Rows.Count - (grid.AllowUserToAddRows ? 1 : 0));
                for (int c = 0; c < 25; c++) Assert.Equal(Row[c], grid[c, 0].Value);
                Assert.Equal("ETHUSDT", grid[0, 1].Value);
                // Cell 23 differs between the two rows, which shows each row is restored on its
                // own rather than copied from the first.
                Assert.Equal("0.5", grid[23, 1].Value);
                File.Delete(file);
            }
        }

        [Fact]
        public void NewRowGetsItsFlags()
        {
            using (var form = new Form1())
            {
                var grid = form.Get<DataGridView>("dataGridView1");
                int r = grid.Rows.Add();
                var args = new DataGridViewRowEventArgs(grid.Rows[r]);
                // OnDefaultValuesNeeded is protected, so reflection raises the event the grid
                // raises when a user starts a new row.
                typeof(DataGridView).GetMethod("OnDefaultValuesNeeded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(grid, new object[] { args });
                Assert.Equal("False", grid[1, r].Value);
                Assert.Equal("True", grid[2, r].Value);
                Assert.Equal("True", grid[3, r].Value);
            }
        }

        [Fact]
        public void DeleteKeyRemovesTheCurrentRow()
        {
            using (var form = new Form1())
            {
                var grid = form.Get<DataGridView>("dataGridView1");
                grid.Rows.Add(Row);
                var second = (string[])Row.Clone(); second[0] = "ETHUSDT";
                grid.Rows.Add(second);
                grid.CurrentCell = grid[0, 0];
                // The current cell is in row 0, so that row is removed and ETHUSDT moves up to row
                // 0.
                typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(grid, new object[] { new KeyEventArgs(Keys.Delete) });
                Assert.Equal("ETHUSDT", grid[0, 0].Value);
                Assert.Equal(1, grid.Rows.Count - (grid.AllowUserToAddRows ? 1 : 0));
            }
        }
    }
}
