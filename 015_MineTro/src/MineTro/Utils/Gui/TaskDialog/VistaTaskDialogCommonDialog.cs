/*
 * Lets a VistaTaskDialog run through the WinForms CommonDialog flow: RunDialog shows it on the
 * owner window, stores the returned id and the verification flag for the properties, and reports
 * success unless the id equals IdCancel. Reset is passed straight through to the task dialog.
 */
using System;
using System.Windows.Forms;


namespace MineTro.Utils.Gui.TaskDialog
{
	public class VistaTaskDialogCommonDialog : CommonDialog
	{
		private const int IdCancel = 2;

		private VistaTaskDialog _taskDialog;
		private int _taskDialogResult;
		private bool _verificationFlagCheckedResult;


		public VistaTaskDialogCommonDialog( VistaTaskDialog taskDialog )
		{
			if( taskDialog == null )
				throw new ArgumentNullException( "taskDialog" );
			_taskDialog = taskDialog;
		}


		public VistaTaskDialog TaskDialog
		{
			get { return _taskDialog; }
		}

		public int TaskDialogResult
		{
			get { return _taskDialogResult; }
		}

		public bool VerificationFlagCheckedResult
		{
			get { return _verificationFlagCheckedResult; }
		}


		public override void Reset()
		{
			_taskDialog.Reset();
		}

		protected override Boolean RunDialog( IntPtr hwndOwner )
		{
			_taskDialogResult = _taskDialog.Show( hwndOwner, out _verificationFlagCheckedResult );
			return ( _taskDialogResult != IdCancel );
		}
	}
}
