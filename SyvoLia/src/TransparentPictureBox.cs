/*
 * A picture box whose background starts transparent, so its parent's background shows through.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SyvoLia
{
	public class TransparentPictureBox : PictureBox
	{
		public TransparentPictureBox()
		{
			BackColor = Color.Transparent;
		}
	}
}
