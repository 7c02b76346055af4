/*
 * Runs elaborazione and finestra end to end on a temporary copy of the stubs tree, made the
 * current directory so the relative template and output paths resolve inside it. Each test
 * triggers a rewrite, then verifica_riscrittura compares the log and every output line with the
 * templates. In that check, each placeholder must become one pair of fields from the matching
 * weapon list. Other tests drive the timer, the window button and failing reads or writes. Where a
 * test fails, the failure comes from the log or from the files the rewrite left on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace LanlaVex
{
	// Ogni prova lavora su una copia di stubs/ resa cartella corrente: una sola classe, quindi nessun parallelismo
	public class prove : IDisposable
	{
		/// <summary>
		/// The N format gives 32 hex digits with no hyphens, so each test instance gets its own
		/// folder.
		/// </summary>
		private string cartella_prova = Path.Combine(Path.GetTempPath(), "lanlavex_" + Guid.NewGuid().ToString("N"));
		private string cartella_originale = Directory.GetCurrentDirectory();
		private const string modelli = "game/Gamedata/___SelteDex___/";
		private const string uscita = "game/Gamedata/Config/gameplay/";
		private elaborazione motore = new elaborazione();
		private List<string> messaggi = new List<string>();

		public prove()
		{
			// Climbs four levels from the test binaries folder to reach stubs.
			string stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs");
			foreach (string file in Directory.GetFiles(stubs, "*", SearchOption.AllDirectories))
			{
				// The suffix keeps the path below stubs, leading separator included, so the copy
				// mirrors the tree.
				string copia = cartella_prova + file.Substring(stubs.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copia));
				File.Copy(file, copia);
			}
			Directory.SetCurrentDirectory(cartella_prova);
			// File riscritti da un avvio del programma in stubs/
			foreach (string file in file_riscritti())
				File.Delete(file);
			// Trim drops the space added when either part is empty, for example an empty tipo with
			// "x" gives "x".
			motore.OnPippo += (tipo, contenuto) => messaggi.Add((tipo + " " + contenuto).Trim());
		}

		public void Dispose()
		{
			// The temporary folder is current, so the working directory must be restored before
			// the delete.
			Directory.SetCurrentDirectory(cartella_originale);
			Directory.Delete(cartella_prova, true);
		}

		private string[] file_riscritti()
		{
			return Directory.Exists(uscita) ? Directory.GetFiles(uscita, "*.xml") : new string[0];
		}

		// Campo privato, dove il risultato non si vede da fuori
		private static object campo(object oggetto, string nome)
		{
			// A wrong field name makes GetField return null and the test fails with an exception.
			return oggetto.GetType().GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oggetto);
		}

		// Finita la riscrittura, e passato un tick già in coda, il contatore non conta più
		private void verifica_contatore_fermo()
		{
			// Two reads 250 ms apart must match, so no tick was counted in between.
			System.Threading.Thread.Sleep(250);
			object contato = campo(motore, "tempoIntercorso");
			System.Threading.Thread.Sleep(250);
			Assert.Equal(contato, campo(motore, "tempoIntercorso"));
		}

		// Campi 1 e 2 di ogni riga di una lista di armi, come righe rientrate di due tab
		private HashSet<string> coppie(string lista)
		{
			// For a line "a; Pistol ; 12" this gives "\t\tPistol|\t\t12", the same shape as two
			// output lines joined by a bar.
			return new HashSet<string>(File.ReadAllLines(modelli + lista).Select(riga => riga.Split(';')).Select(campi => "\t\t" + campi[1].Trim() + "|\t\t" + campi[2].Trim()));
		}

		// Riga di avvio, 26 SUCCESS e ogni segnaposto sostituito da una riga della lista giusta
		private void verifica_riscrittura(IList<string> registro)
		{
			Assert.StartsWith("--- Elaboration started at", registro[0]);
			// Both sides are sorted with ordinal comparison, so the order in which SUCCESS lines
			// arrive does not matter.
			string[] nomi = Directory.GetFiles(modelli, "character_desc_*.xml").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
			Assert.Equal(26, nomi.Length);
			Assert.Equal(nomi.Select(n => "SUCCESS: " + n), registro.Skip(1).OrderBy(n => n, StringComparer.Ordinal));
			Assert.Equal(26, file_riscritti().Length);
			HashSet<string> pistole = coppie("SelteDex_Handgun.txt"), fucili = coppie("SelteDex_Rifle.txt");
			foreach (string nome in nomi)
			{
				string[] scritto = File.ReadAllLines(uscita + nome);
				int r = 0;
				// Template lines are trimmed and output lines are not, so copied lines must be
				// written without indentation. Each placeholder adds one extra output line, for
				// example five template lines with one placeholder give six.
				foreach (string riga in File.ReadAllLines(modelli + nome).Select(l => l.Trim()))
				{
					if (riga == "___SELTEDEX_HANDGUN___" || riga == "___SELTEDEX_RIFLE___")
					{
						Assert.Contains(scritto[r] + "|" + scritto[r + 1], riga == "___SELTEDEX_RIFLE___" ? fucili : pistole);
						r += 2;
					}
					else
						Assert.Equal(riga, scritto[r++]);
				}
				Assert.Equal(r, scritto.Length);
			}
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		public void riscrittura_in_ogni_modalita(int modalita)
		{
			motore.attivazione(modalita);
			verifica_riscrittura(messaggi);
		}

		[Fact]
		public void seconda_attivazione_solo_riscrive()
		{
			motore.attivazione(1);
			// The lists are moved away after the first run, so the second run passes only if it
			// does not read them again.
			File.Move(modelli + "SelteDex_Rifle.txt", "fucili");
			File.Move(modelli + "SelteDex_Handgun.txt", "pistole");
			foreach (string file in file_riscritti())
				File.Delete(file);
			messaggi.Clear();
			motore.attivazione(2);
			// Le liste tornano al loro posto solo per la verifica
			File.Move("fucili", modelli + "SelteDex_Rifle.txt");
			File.Move("pistole", modelli + "SelteDex_Handgun.txt");
			verifica_riscrittura(messaggi);
			verifica_contatore_fermo();
		}

		[Fact]
		public void timer_riscrive_al_tick_del_clock()
		{
			Timer clock = (Timer)campo(motore, "clock");
			motore.attivazione_timer(30);
			Assert.True(clock.Enabled);
			// 30 minutes times 60000 ms each is 1800000 ms.
			Assert.Equal(1800000, clock.Interval);
			// A tick from any sender other than clock must log nothing.
			motore.Timer_Tick(new object(), EventArgs.Empty);
			Assert.Empty(messaggi);
			motore.Timer_Tick(clock, EventArgs.Empty);
			verifica_riscrittura(messaggi);
			motore.disattivazione_timer();
			Assert.False(clock.Enabled);
		}

		[Fact]
		public void finestra_riscrive_dal_bottone()
		{
			using (finestra principale = new finestra())
			{
				principale.Show();
				principale.radio_gauss.Checked = true;
				principale.bottone_elabora.PerformClick();
				// Reads the window's private motore and then its bottone_radio, which must hold 2
				// after the weighted button is clicked.
				Assert.Equal(2, campo(campo(principale, "motore"), "bottone_radio"));
				verifica_riscrittura(principale.registro.Items.Cast<string>().Select(riga => riga.Trim()).ToList());
			}
		}

		[Theory]
		[InlineData("c:/LanlaVex_Config.txt", "READ ERROR LanlaVex_Config.txt")]
		[InlineData(modelli + "SelteDex_Rifle.txt", "READ ERROR SelteDex_Rifle.txt")]
		[InlineData(modelli + "SelteDex_Handgun.txt", "READ ERROR SelteDex_Handgun.txt")]
		[InlineData(modelli + "character_desc_escape.xml", "READ ERROR character_desc_escape.xml")]
		[InlineData(uscita, "WRITE ERROR character_desc_aes.xml")]
		public void errori_fermano_la_riscrittura(string da_togliere, string errore)
		{
			// uscita is a folder, and every other case names a file.
			if (Directory.Exists(da_togliere))
				Directory.Delete(da_togliere, true);
			else
				File.Delete(da_togliere);
			motore.attivazione(3);
			Assert.Equal(errore, messaggi.Last());
			// Solo i file prima dell'errore sono scritti
			Assert.Equal(messaggi.Count(m => m.StartsWith("SUCCESS: ")), file_riscritti().Length);
			verifica_contatore_fermo();
		}
	}
}
