/*
 * A popup numeric keypad that builds a number as text in etrQtd, one key at a time, using a comma
 * as the decimal separator. On confirm it parses that text into Valor and sets Finished. Callers
 * await PopupClosedTask, which is completed by confirm, back, a long enough downward drag, or the
 * page disappearing. Several of these can fire for the same close, so each one uses TrySetResult.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ElreTo.Utils;

namespace ElreTo.Pages.Comum {
	public partial class TecladoPopup : Rg.Plugins.Popup.Pages.PopupPage {
		/// <summary>
		/// The task always completes with true, so callers must read Finished to tell confirm from
		/// cancel.
		/// </summary>
		public Task PopupClosedTask => this.TaskCompletionSource.Task;

		/// <summary>
		/// Last downward drag distance, kept between Running and Completed pan events to decide
		/// whether to dismiss.
		/// </summary>
		double Verticaltransition { get; set; }
		private TaskCompletionSource<bool> TaskCompletionSource { get; set; } = new TaskCompletionSource<bool>();
		public bool Finished { get; set; }
		public decimal Valor { get; set; }

		public TecladoPopup (bool bloquearVirgula = false) {

			this.InitializeComponent ();
			Logger.AberturaPagina ("TecladoPopup");
			etrQtd.Focus ();
			if (bloquearVirgula) {
				this.BtnVirgula.IsEnabled = false;
				this.BtnVirgula.BorderWidth = 0;
			}
		}

		public void OnButtonNumber1Clicked (object sender, EventArgs args) {
			InserirDigito (1);
		}

		public void OnButtonNumber2Clicked (object sender, EventArgs args) {
			InserirDigito (2);
		}

		public void OnButtonNumber3Clicked (object sender, EventArgs args) {
			InserirDigito (3);
		}
		public void OnButtonNumber4Clicked (object sender, EventArgs args) {
			InserirDigito (4);
		}
		public void OnButtonNumber5Clicked (object sender, EventArgs args) {
			InserirDigito (5);
		}
		public void OnButtonNumber6Clicked (object sender, EventArgs args) {
			InserirDigito (6);
		}
		public void OnButtonNumber7Clicked (object sender, EventArgs args) {
			InserirDigito (7);
		}
		public void OnButtonNumber8Clicked (object sender, EventArgs args) {
			InserirDigito (8);
		}
		public void OnButtonNumber9Clicked (object sender, EventArgs args) {
			InserirDigito (9);
		}
		public void OnButtonNumber0Clicked (object sender, EventArgs args) {
			InserirDigito (0);
		}

		public void OnButtonPointClicked (object sender, EventArgs args) {
			// Allows only one comma. For example, pressing 1, 2, comma, 5 gives "12,5".
			if (!etrQtd.Text.Contains (",")) {
				etrQtd.Text += ",";
			}
		}

		public void OnButtonEraseClicked (object sender, EventArgs args) {
			if (etrQtd.Text.Length > 0) {
				etrQtd.Text = etrQtd.Text.Substring (0, etrQtd.Text.Length - 1);
				// An empty entry becomes "0", so the text is never empty and InserirDigito can
				// replace the leading zero.
				if (etrQtd.Text.Length == 0) {
					etrQtd.Text = "0";
				}
			}
		}

		private void InserirDigito (int valor) {
			// A lone "0" is replaced rather than appended to, so pressing 5 gives "5" and not
			// "05".
			if (this.etrQtd.Text.Length == 1 && "0".Equals (etrQtd.Text)) {
				etrQtd.Text = valor.ToString ();
			} else {
				etrQtd.Text += valor.ToString ();
			}
		}

		public async void OnClickedBack (object sender, EventArgs args) {
			this.Finished = false;
			await this.Navigation.RemovePopupPageAsync (this);
			this.TaskCompletionSource.TrySetResult (true);
		}

		public async void OnClickedCheck (object sender, EventArgs args) {

			try {
				this.Finished = true;
				// The pt-BR culture reads the comma as the decimal point, so "12,5" becomes 12.5.
				this.Valor = Convert.ToDecimal(etrQtd.Text, new CultureInfo ("pt-BR"));
				Logger.Info (this, "Valor digitado -> " + this.Valor.ToString ());
				await this.Navigation.RemovePopupPageAsync (this);
				this.TaskCompletionSource.TrySetResult (true);
			} catch (Exception e) {
				Logger.Erro (e, this, "Erro -> Valor digitado inválido: " + etrQtd.Text + "\r\n" + e.Message);
				this.Finished = false;
			}
		}

		protected override void OnDisappearing () {
			base.OnDisappearing ();
			// Covers closes made outside these handlers; extra completions are ignored.
			this.TaskCompletionSource.TrySetResult (true);
		}

		async void PanGestureRecognizer_PanUpdated (object sender, PanUpdatedEventArgs e) {
			switch (e.StatusType) {
			case GestureStatus.Running:
				// Only downward drags move the frame.
				if (e.TotalY > 0) {
					await frmView.TranslateTo (0, e.TotalY, 250);
					this.Verticaltransition = e.TotalY;
				}
				break;
			case GestureStatus.Completed:

				// A drag past 75 slides the frame to 200 and closes the popup. Otherwise the frame
				// moves to the gesture's final offset and stays open.
				if (this.Verticaltransition > 75) {
					await frmView.TranslateTo (0, 200, 100);
					if (PopupNavigation.Instance.PopupStack.Any ()) {
						this.TaskCompletionSource.TrySetResult (true);
						await PopupNavigation.Instance.RemovePageAsync (this);
					}
				} else {
					await frmView.TranslateTo (0, e.TotalY, 250);
				}
				break;
			}
		}
	}
}
