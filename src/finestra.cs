/*
 * Builds the main window: three radio buttons pick an extraction mode, one button rewrites the
 * files at once, and two buttons start and stop a timed rewrite every chosen number of minutes.
 * All three buttons call into one elaborazione instance, and every message it raises through
 * OnPippo becomes a line of the registro list.
 */
using System;
using System.Windows.Forms;

namespace LanlaVex
{
	public class finestra : Form
	{
		// Motore che riscrive i file, creato una sola volta
		private elaborazione motore = new elaborazione();

		// Modalità di estrazione: 1 rarità, 2 gaussiana, 3 equiprobabile
		public RadioButton radio_rarita = new RadioButton();
		public RadioButton radio_gauss = new RadioButton();
		public RadioButton radio_equi = new RadioButton();

		// Comandi dell'elaborazione e del timer
		public Button bottone_elabora = new Button();
		public NumericUpDown minuti = new NumericUpDown();
		public Button bottone_avvia_timer = new Button();
		public Button bottone_ferma_timer = new Button();

		// Registro dei messaggi dell'elaborazione
		public ListBox registro = new ListBox();

		/// <summary>
		/// Windows Forms needs its UI thread in a single-threaded COM apartment.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new finestra());
		}

		public finestra()
		{
			// Ogni evento diventa una riga del registro, prima di ogni chiamata
			motore.OnPippo += new elaborazione.Pippo(scrittura_registro);

			Text = "LanlaVex";
			Width = 640;
			Height = 420;

			radio_rarita.Text = "Rarity tiers";
			radio_gauss.Text = "Weighted";
			radio_equi.Text = "Equiprobable";
			// Radio buttons sharing the comandi panel uncheck each other, so this makes mode 1 the
			// starting choice.
			radio_rarita.Checked = true;
			bottone_elabora.Text = "Rewrite now";
			// Range runs from one minute to a full day of 1440 minutes, so the int cast in
			// avvia_timer_Click always fits.
			minuti.Minimum = 1;
			minuti.Maximum = 1440;
			minuti.Value = 20;
			bottone_avvia_timer.Text = "Start timer (minutes)";
			bottone_ferma_timer.Text = "Stop timer";

			bottone_elabora.Click += new EventHandler(elabora_Click);
			bottone_avvia_timer.Click += new EventHandler(avvia_timer_Click);
			bottone_ferma_timer.Click += new EventHandler(ferma_timer_Click);

			// Comandi in alto, registro sotto
			FlowLayoutPanel comandi = new FlowLayoutPanel();
			comandi.Dock = DockStyle.Top;
			comandi.AutoSize = true;
			// The array order is the left-to-right order in the flowing panel, which puts minuti
			// between the two timer buttons.
			Control[] controlli = { radio_rarita, radio_gauss, radio_equi, bottone_elabora, bottone_avvia_timer, minuti, bottone_ferma_timer };
			foreach (Control controllo in controlli)
			{
				// Every control except minuti sizes itself to its text, and minuti keeps its
				// default width.
				controllo.AutoSize = controllo != minuti;
				comandi.Controls.Add(controllo);
			}
			registro.Dock = DockStyle.Fill;
			// Docking runs in reverse order of addition, so comandi takes the top first and
			// registro fills what remains; swapping these two lines would let the list cover the
			// buttons.
			Controls.Add(registro);
			Controls.Add(comandi);
		}

		private void scrittura_registro(string tipo, string contenuto)
		{
			registro.Items.Add(tipo + " " + contenuto);
		}

		private int modalita_scelta()
		{
			// If neither of the first two buttons is checked, the result is 3, the equiprobable
			// mode.
			if (radio_rarita.Checked)
				return 1;
			if (radio_gauss.Checked)
				return 2;
			return 3;
		}

		private void elabora_Click(object sender, EventArgs e)
		{
			motore.attivazione(modalita_scelta());
		}

		private void avvia_timer_Click(object sender, EventArgs e)
		{
			motore.attivazione_timer((int)minuti.Value);
		}

		private void ferma_timer_Click(object sender, EventArgs e)
		{
			motore.disattivazione_timer();
		}
	}
}
