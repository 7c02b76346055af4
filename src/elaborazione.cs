using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace LanlaVex
{
	public class elaborazione
	{
		// Dichiarazione del meccanismo del delegate

		public delegate void Pippo(string tipo, string contenuto);
		/// <summary>
		/// The first argument is the message or error kind. The second argument is the file
		/// involved, or an empty string.
		/// </summary>
		public event Pippo OnPippo;  // evento di tipo delegate

		//####################

		// Variabili generiche
		private int i, j;
		private int bottone_radio;
			
		// Path di Stalker
		private string path_stalker;

		// Line dei caricamenti
		private string linea;
		
		// Tokenizzatore, la classica virgola di separazione
		private string[] tokenizzatore = new string[7];
		private char[] delimiterToken = new Char[] {';'};

		// Tokenizzatore path, la classica barra di separazione
		private char[] delimiterChars = new char[] {'\\'};
		
		// Path con il file di configurazione dello Scrambler
		private string path = @"c:\LanlaVex_Config.txt";
		
		// Parti che comporranno il path di scrittura riscritture e lettura file
		private string path_files = @"Gamedata\___SelteDex___\";
		private string path_config = @"Gamedata\Config\gameplay\";
		
		// Vettore di comodo, che contiene le righe riscritte
		private ArrayList vettore_globale = new ArrayList();
		
		// Vettori contenenti i fucili dell' SelteDex, suddivisi per rarità (Cioè in base a, VERY COMMON, COMMON, UNCOMMON, RARE, VERY RARE)
		private ArrayList fucili_very_common = new ArrayList();
		private ArrayList fucili_common = new ArrayList();
		private ArrayList fucili_uncommon = new ArrayList();
		private ArrayList fucili_rare = new ArrayList();
		private ArrayList fucili_very_rare = new ArrayList();

		// Vettori contenenti le pistole dell' SelteDex, suddivisi per rarità (Cioè in base a, VERY COMMON, COMMON, UNCOMMON, RARE, VERY RARE)
		private ArrayList pistole_very_common = new ArrayList();
		private ArrayList pistole_common = new ArrayList();
		private ArrayList pistole_uncommon = new ArrayList();
		private ArrayList pistole_rare = new ArrayList();
		private ArrayList pistole_very_rare = new ArrayList();
		
		// Vettori contenenti tutti i fucili e tutte le pistole, per fini di opzione Gaussiana
		private ArrayList fucili_gauss = new ArrayList();
		private ArrayList pistole_gauss = new ArrayList();
		
		// Vettori contenenti tutti i fucili e pistole, per fini di opzione Equiprobabile
		private ArrayList fucili_equi = new ArrayList();
		private ArrayList pistole_equi = new ArrayList();

		// Variabili di comodo, per il calcolo delle ore di elaborazione
		private DateTime ora_esecuzione = new DateTime();
		private bool eseguito_una_volta = false;
		private long tempoIntercorso = 0;

		// Variabili legate al timer
		private Timer clock = new Timer();
		private Timer timer = new Timer();
		private int tempo_millisecondi = 1200000;
		
		// Vettore contenente i file da caricare e riscrivere
		private string[] files_da_caricare = {
												"character_desc_aes.xml", "character_desc_aes2.xml",
												"character_desc_agroprom.xml", "character_desc_bandit.xml",
												"character_desc_bar.xml", "character_desc_dar.xml",
												"character_desc_darkvalley.xml", "character_desc_deadcity.xml",
												"character_desc_dolg.xml", "character_desc_ecolog.xml",
												"character_desc_escape.xml", "character_desc_garbage.xml",
												"character_desc_general.xml", "character_desc_killer.xml",
												"character_desc_kishka.xml", "character_desc_military.xml",
												"character_desc_monolit.xml", "character_desc_pripyat.xml",
												"character_desc_radar.xml", "character_desc_sarcofag.xml",
												"character_desc_simulation.xml", "character_desc_stalker.xml",
												"character_desc_soldier.xml", "character_desc_svoboda.xml",
												"character_desc_yantar.xml", "character_desc_zombied.xml"
											 };

		// Varibili per settare con maggior precisione il random di C#
		Random valore_casuale = new Random();
		Random valore_casuale_pistola = new Random();
		Random valore_casuale_fucile = new Random();
		
		//####################
		
		
		public elaborazione()
		{
			// clock is a Windows Forms timer, so Timer_Tick runs on the UI thread, and a rewrite
			// blocks the interface while it runs.
			clock.Tick += new System.EventHandler(Timer_Tick);
		}
		
		/// <summary>
		/// bottone selects the draw mode used by estrattore. The first call loads the path and the
		/// weapon lists and then rewrites the files. Later calls only rewrite.
		/// </summary>
		public void attivazione(int bottone)
		{
			bottone_radio = bottone;
			if (eseguito_una_volta == true)
				caricamento_e_modifica();
			else
				caricamento_path_di_Stalker();
		}

		private void counter_Elapsed(object sender,
                             System.Timers.ElapsedEventArgs e)
		{
   			tempoIntercorso++;
		}
		
		/// <summary>
		/// The first line of c:\LanlaVex_Config.txt is used as the game root. It is concatenated
		/// directly with the relative folders, so it must end with a backslash.
		/// </summary>
		private void caricamento_path_di_Stalker() // Caricamento del path di Stalker
		{
			// Caricamento del pathg
			try
			{
				StreamReader input = new StreamReader(path);
				path_stalker = input.ReadLine();
				input.Close();
				Trace.WriteLine("Elaborazione - Path caricato.");
				caricamento_vettori_fucili();
			}
			catch
			{
				// OnPippo is raised without a null check, so a subscriber must be attached before
				// attivazione or the timer is used.
				OnPippo("READ ERROR", "LanlaVex_Config.txt");
			}
		}
		
		private void caricamento_vettori_fucili()
		{
			// Caricamento dei vettori FUCILI
			try
			{
				StreamReader input = new StreamReader(path_stalker + path_files + "SelteDex_Rifle.txt");
				linea = input.ReadLine();
				
				while ( linea != null)
				{
					tokenizzatore = linea.Split(delimiterToken);
					tokenizzatore[0] = tokenizzatore[0].Trim();
						
					// Only a first field that exactly equals one of these marker strings selects
					// its tier. Any other line, including a blank one, falls to default and counts
					// as very rare.
					switch (tokenizzatore[0])
					{
						// FUCILI
						case("<!-- VERY COMMON -->\\n"):
							// The number of copies added to fucili_gauss is the weight: 5 very
							// common, 4 common, 3 uncommon, 2 rare, 1 very rare. Drawing a uniform
							// index from that list reproduces those ratios.
							fucili_very_common.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							// fucili_equi holds each line once, so every rifle has the same chance
							// regardless of tier.
							fucili_equi.Add(linea);
							break;
						
						case("<!-- COMMON -->\\n"):
							fucili_common.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_equi.Add(linea);
							break;
						
						case("<!-- UNCOMMON -->\\n"):
							fucili_uncommon.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_equi.Add(linea);
							break;
	
						case("<!-- RARE -->\\n"):
							fucili_rare.Add(linea);
							fucili_gauss.Add(linea);
							fucili_gauss.Add(linea);
							fucili_equi.Add(linea);
							break;
						
						case("<!-- VERY RARE -->\\n"):
							fucili_very_rare.Add(linea);
							fucili_gauss.Add(linea);
							fucili_equi.Add(linea);
							break;
							
						default:
							fucili_very_rare.Add(linea);
							fucili_gauss.Add(linea);
							fucili_equi.Add(linea);
							break;
						// FUCILI					
					}
					// Line da rileggere
					linea = input.ReadLine();
				}
				input.Close();
				caricamento_vettori_pistole();
			}
			catch
			{
				OnPippo("READ ERROR", "SelteDex_Rifle.txt");
				return;
			}
			Trace.WriteLine("Elaborazione - Vettori fucili caricati!");
		}
		
		private void caricamento_vettori_pistole()
		{
			// Caricamento dei vettori PISTOLE
			try
			{
				StreamReader input = new StreamReader(path_stalker + path_files + "SelteDex_Handgun.txt");
				linea = input.ReadLine();
				
				while ( linea != null)
				{
					tokenizzatore = linea.Split(delimiterToken);
					tokenizzatore[0] = tokenizzatore[0].Trim();
						
					switch (tokenizzatore[0])
					{
						// PISTOLE
						case("<!-- VERY COMMON -->\\n"):
							// Same weighting as for rifles: 5/4/3/2/1 copies in pistole_gauss and
							// one copy in pistole_equi.
							pistole_very_common.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_equi.Add(linea);
							break;
						
						case("<!-- COMMON -->\\n"):
							pistole_common.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_equi.Add(linea);
							break;
						
						case("<!-- UNCOMMON -->\\n"):
							pistole_uncommon.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_equi.Add(linea);
							break;
	
						case("<!-- RARE -->\\n"):
							pistole_rare.Add(linea);
							pistole_gauss.Add(linea);
							pistole_gauss.Add(linea);
							pistole_equi.Add(linea);
							break;
						
						case("<!-- VERY RARE -->\\n"):
							pistole_very_rare.Add(linea);
							pistole_gauss.Add(linea);
							pistole_equi.Add(linea);
							break;
							
						default:
							pistole_very_rare.Add(linea);
							pistole_gauss.Add(linea);
							pistole_equi.Add(linea);
							break;
						// PISTOLE					
					}
					// Line da rileggere
					linea = input.ReadLine();
				}
				input.Close();
				// Both weapon files must be loaded and shuffled before the first rewrite. The
				// lists stay loaded for later runs, which go straight to caricamento_e_modifica.
				scrambler_nello_scrambler();
				caricamento_e_modifica();
			}
			catch
			{
				OnPippo("READ ERROR", "SelteDex_Handgun.txt");
				return;
			}
			Trace.WriteLine("Elaborazione - Vettori pistole caricati!");
		}
		
		/// <summary>
		/// Swaps each position with a random position in the same list. Draws pick a uniform random
		/// index, so this does not change the chance of any weapon being picked.
		/// </summary>
		private void scrambler_nello_scrambler() // Nello scrambler, viene mescolato un altro scrambler, solo Gaussiano ed Equiprobabile
		{
			// Scrambler su vettori Gaussiani fucili
			for (i = 0; i < fucili_gauss.Count; i++)
			{
				int valore_casuale_temporaneo = valore_casuale.Next(fucili_gauss.Count);
				string stringa_temporanea = fucili_gauss[i].ToString();
				fucili_gauss[i] = fucili_gauss[valore_casuale_temporaneo];
				fucili_gauss[valore_casuale_temporaneo] = stringa_temporanea;
			}
			// Scrambler su vettori Gaussiani pistole
			for (i = 0; i < pistole_gauss.Count; i++)
			{
				int valore_casuale_temporaneo = valore_casuale.Next(pistole_gauss.Count);
				string stringa_temporanea = pistole_gauss[i].ToString();
				pistole_gauss[i] = pistole_gauss[valore_casuale_temporaneo];
				pistole_gauss[valore_casuale_temporaneo] = stringa_temporanea;
			}
			// Scrambler su vettori Equiprobabili fucili
			for (i = 0; i < fucili_equi.Count; i++)
			{
				int valore_casuale_temporaneo = valore_casuale.Next(fucili_equi.Count);
				string stringa_temporanea = fucili_equi[i].ToString();
				fucili_equi[i] = fucili_equi[valore_casuale_temporaneo];
				fucili_equi[valore_casuale_temporaneo] = stringa_temporanea;
			}
			// Scrambler su vettori Equiprobabili pistole
			for (i = 0; i < pistole_equi.Count; i++)
			{
				int valore_casuale_temporaneo = valore_casuale.Next(pistole_equi.Count);
				string stringa_temporanea = pistole_equi[i].ToString();
				pistole_equi[i] = pistole_equi[valore_casuale_temporaneo];
				pistole_equi[valore_casuale_temporaneo] = stringa_temporanea;
			}
		}
		
		/// <summary>
		/// Rewrites every file in files_da_caricare from the Gamedata\___SelteDex___ templates into
		/// Gamedata\Config\gameplay. The first read or write error reports that file and stops, so
		/// later files keep their previous content. eseguito_una_volta is set only after all files
		/// succeed.
		/// </summary>
		private void caricamento_e_modifica() // Modifica dei file di configurazione in base al random settato sui paramentri dell'utente
		{
			ora_esecuzione = DateTime.Now;
			OnPippo("--- Elaboration started at " + ora_esecuzione.ToString(), "");
   			
   			// counter counts its 1 ms ticks into tempoIntercorso. It runs on a thread-pool thread
   			// and is disposed when the rewrite ends or stops on an error.
   			System.Timers.Timer counter = new System.Timers.Timer();
			counter.Elapsed += new System.Timers.ElapsedEventHandler(counter_Elapsed);
			counter.Interval = 1;
			counter.Start();
			
			for (i = 0; i < files_da_caricare.Length; i++)
			{
				string path_di_scrittura = path_stalker + path_config + files_da_caricare[i];
				string path_di_lettura = path_stalker + path_files + files_da_caricare[i];
				
				// Caricamento, DA scrivRe e modifica
				StreamReader input = null;
				try
				{
					input = new StreamReader(path_di_lettura);
					linea = input.ReadLine();
					vettore_globale.Clear();
					
					while ( linea != null)
					{
						linea = linea.Trim();
						
						// Placeholder lines must match exactly after trimming. Every other line is
						// copied through trimmed, so the original indentation is not kept.
						if ( linea != "___SELTEDEX_HANDGUN___" && linea != "___SELTEDEX_RIFLE___")
						{
							vettore_globale.Add(linea);
						}
						else
						{
							if ( linea == "___SELTEDEX_HANDGUN___")
							{
								// A weapon line needs at least three ';'-separated fields. Fields
								// 1 and 2 become two lines, each indented with two tabs. Field 0
								// only selects the rarity.
								linea = estrattore("pistola");
								tokenizzatore = linea.Split(delimiterToken);
								vettore_globale.Add("\t\t" + tokenizzatore[1].Trim());
								vettore_globale.Add("\t\t" + tokenizzatore[2].Trim());
							}
							else
							{
								if ( linea == "___SELTEDEX_RIFLE___")
								{
									linea = estrattore("rifle");
									tokenizzatore = linea.Split(delimiterToken);
									vettore_globale.Add("\t\t" + tokenizzatore[1].Trim());
									vettore_globale.Add("\t\t" + tokenizzatore[2].Trim());
								}
							}
						}
	
						linea = input.ReadLine();
					}
					input.Close();
				}
				catch
				{
					// Il template resta chiuso anche se l'estrazione fallisce
					if (input != null)
						input.Close();
					counter.Dispose();
					OnPippo("READ ERROR", files_da_caricare[i]);
					return;
				}
	
				// Scrittura file casciati nuovi dopo scrambler
				try
				{
					// File.CreateText overwrites the target file. A template is written only after
					// it has been fully read into vettore_globale.
					StreamWriter output = File.CreateText(path_di_scrittura);
					for (j = 0; j < vettore_globale.Count; j++)
					{
						output.WriteLine(vettore_globale[j]);
					}
					output.Close();
					OnPippo("SUCCESS: " + files_da_caricare[i], "");
				}
				catch
				{
					counter.Dispose();
					OnPippo("WRITE ERROR", files_da_caricare[i]);
					return;
				}
			}
			counter.Dispose();
			eseguito_una_volta = true;
		}
		
		/// <summary>
		/// Returns one full weapon line from the rifle or handgun lists, chosen by bottone_radio. 1
		/// means rarity tiers, 2 means the gaussian list, and any other value means the
		/// equiprobable list.
		/// </summary>
		private string estrattore ( string arma )
		{
			int casuale_generale, massimo = 0, fucile, pistola;
			string estratto_fucile = "fucile"; 
			string estratto_pistola = "pistola";
			
			// Valori randomizzati, 0 iniziale ed il massimo è il massimo di elementi settabili nei vettori
			casuale_generale = valore_casuale_pistola.Next(1234) + 1;
			casuale_generale = valore_casuale_fucile.Next(5678) + 1;
						
			// Gives 1..15. The tier ranges give the weights 5/15 very common (11-15), 4/15 common
			// (7-10), 3/15 uncommon (4-6), 2/15 rare (2-3) and 1/15 very rare (1).
			casuale_generale = valore_casuale.Next(15) + 1;
			
			if ( arma == "rifle" )
			{
				if ( bottone_radio == 1 )
				{
					// An empty tier list gives Next(0) = 0, and indexing the empty list then
					// throws. In caricamento_e_modifica that throw is reported as a READ ERROR for
					// the current file. Every tier must therefore hold at least one line when
					// bottone_radio is 1.
					if ( casuale_generale >= 11 )
					{
						massimo = fucili_very_common.Count;
						fucile = valore_casuale_fucile.Next(massimo);
						estratto_fucile = fucili_very_common[fucile].ToString();
						return estratto_fucile;
					}
					
					if (casuale_generale >= 7 &&  casuale_generale <= 10)
					{
						massimo = fucili_common.Count;
						fucile = valore_casuale_fucile.Next(massimo);
						estratto_fucile = fucili_common[fucile].ToString();
						return estratto_fucile;
					}
					
					if ( casuale_generale >= 4 && casuale_generale <= 6 )
					{
						massimo = fucili_uncommon.Count;
						fucile = valore_casuale_fucile.Next(massimo);
						estratto_fucile = fucili_uncommon[fucile].ToString();
						return estratto_fucile;
					}
					
					if ( casuale_generale == 3 || casuale_generale == 2 )
					{
						massimo = fucili_rare.Count;
						fucile = valore_casuale_fucile.Next(massimo);
						estratto_fucile = fucili_rare[fucile].ToString();
						return estratto_fucile;
					}
	
					massimo = fucili_very_rare.Count;
					fucile = valore_casuale_fucile.Next(massimo);
					estratto_fucile = fucili_very_rare[fucile].ToString();
					return estratto_fucile;
				}
				else
				{
					if (bottone_radio == 2 )
					{
						return fucili_gauss[valore_casuale.Next(fucili_gauss.Count)].ToString();
					}
					else
					{
						return fucili_equi[valore_casuale.Next(fucili_equi.Count)].ToString();
					}
				}
			}
			else
			{
				if ( bottone_radio == 1 )
				{
					if ( casuale_generale >= 11 )
					{
						massimo = pistole_very_common.Count;
						pistola = valore_casuale_pistola.Next(massimo);
						estratto_pistola = pistole_very_common[pistola].ToString();
						return estratto_pistola;
					}
					
					if (casuale_generale >= 7 &&  casuale_generale <= 10)
					{
						massimo = pistole_common.Count;
						pistola = valore_casuale_pistola.Next(massimo);
						estratto_pistola = pistole_common[pistola].ToString();
						return estratto_pistola;
					}
					
					if ( casuale_generale >= 4 && casuale_generale <= 6 )
					{
						massimo = pistole_uncommon.Count;
						pistola = valore_casuale_pistola.Next(massimo);
						estratto_pistola = pistole_uncommon[pistola].ToString();
						return estratto_pistola;
					}
					
					if ( casuale_generale == 2 || casuale_generale == 3 )
					{
						massimo = pistole_rare.Count;
						pistola = valore_casuale_pistola.Next(massimo);
						estratto_pistola = pistole_rare[pistola].ToString();
						return estratto_pistola;
					}
	
					massimo = pistole_very_rare.Count;
					pistola = valore_casuale_pistola.Next(massimo);
					estratto_pistola = pistole_very_rare[pistola].ToString();
					return estratto_pistola;
				}
				else
				{
					if (bottone_radio == 2 )
					{
						return pistole_gauss[valore_casuale.Next(pistole_gauss.Count)].ToString();
					}
					else
					{
						return pistole_equi[valore_casuale.Next(pistole_equi.Count)].ToString();
					}
				}
			}
		}
		
		/// <summary>
		/// tempo is in minutes: tempo_millisecondi is 20 minutes, so tempo * 1200000 / 20 gives the
		/// interval in ms. For example, tempo 30 gives 1800000 ms (30 minutes).
		/// </summary>
		public void attivazione_timer(int tempo)
		{

			Trace.WriteLine("Elaborazione - Attivazione_timer (" + tempo + ")");
			clock.Enabled = true;
			clock.Interval = tempo * tempo_millisecondi / 20;
			clock.Start();

		}

		public void disattivazione_timer()
		{
			clock.Stop();
			clock.Enabled =  false;
			Trace.WriteLine("Elaborazione - Disattivazione_timer");
		}


		/// <summary>
		/// Only ticks from clock trigger a run. Runs before a successful first pass reload
		/// everything through attivazione. Later runs reuse the loaded lists and the last
		/// bottone_radio.
		/// </summary>
		public void Timer_Tick(Object sender, EventArgs eArgs)
		{	
			if (sender == clock)
			{
				Trace.WriteLine("Tick - Evento temporale!!!");
				if (eseguito_una_volta == false)
				{
					attivazione(bottone_radio);
				}
				else
				{
					caricamento_e_modifica();
				}
			}
		}

	}
}
