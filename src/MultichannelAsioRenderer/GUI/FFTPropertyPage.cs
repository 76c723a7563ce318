/*
 * Builds the spectrum analyzer property page and its spectrum viewer through InitializeComponent.
 */
using NAudio.Wave;
using System;
using System.Windows.Forms;

namespace MultichannelAsioRenderer.GUI
{
	using System.Runtime.InteropServices;

	[ComVisible(true), Guid("6E012D76-71FA-441F-9534-D67C73DE3E1E")]
	public partial class FFTPropertyPage : DirectShow.BaseClasses.BasePropertyPage, IUpdateData
	{
		public FFTPropertyPage()
		{
			InitializeComponent();
		}
	}
}
