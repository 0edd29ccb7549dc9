using Telvovio.DocConv.Common;
using Microsoft.Win32;
using System;
using Telvovio.ToPDF.Support;
using System.Windows.Forms;
using Telvovio.General;
using System.Configuration;


namespace Telvovio.Support.PDFCreator
{
	public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
	{
		#region TimerError - ceka se dokud nedojde k dokonceni ulohy v PDFCreatoru
		private void m_oTimerError_Tick(object sender, EventArgs e)
		{

			//kontroluj, zda neni chyba v PDFCreatoru
			try
			{

				// Only a non-empty description overwrites m_sError, so an earlier error is kept
				// until a new one appears.
				if (m_oCreator != null && m_oCreator.cError != null && m_oCreator.cError.Description != null)
				{
					string l_sError = m_oCreator.cError.Description.ToString();

					if (!String.IsNullOrEmpty(l_sError))
						m_sError = l_sError;
				}


			}
			catch (Exception ex)
			{
				// A failure while reading the error is itself reported as the error.
				m_sError = ex.Message;
			}

		}
		#endregion

		/// <summary>
		/// Inicializuje timer
		/// </summary>
		private void InitializeTimer()
		{
			m_oTimerError = new Timer();
			m_oTimerError.Interval = 100;		//0,1 s
			m_oTimerError.Tick += new EventHandler(m_oTimerError_Tick);
		}

		#region IsPDFCreatorInstalled(out string errorText, out string version)
		/// <summary>
		/// kontroluje, zda máme na klientovi nainstalovaný PDFcreator
		/// 1. podle nastaveni zda je x64 nebo ne
		/// 2. kontroluje verzi v registrech (ApplicationVersion)
		/// 3. pokud neexistuje PDFCreator3 klic, zkusi najit PDFCreator2 klic (verze je tam i v podadresari) 
		/// </summary>
		/// <param name="errorText"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		public static bool IsPDFCreatorInstalled(out string errorText, out string version, GDocConvLog log = null)
		{
			string l_sApplicationPath;
			// The application path is discarded.
			return IsPDFCreatorInstalled(out errorText, out version, out l_sApplicationPath, log);
		}
		#endregion

		#region IsPDFCreatorInstalled(out string errorText, out string version, out string applicationPath)
		/// <summary>
		/// jak IsPDFCreatorInstalled(out string errorText, out string version), ale vrati i cestu k exe programu
		/// </summary>
		/// <param name="errorText"></param>
		/// <param name="version"></param>
		/// <param name="applicationPath"></param>
		/// <returns></returns>
		public static bool IsPDFCreatorInstalled(out string errorText, out string version, out string applicationPath, GDocConvLog log = null)
		{
			// Outputs start empty so every failure path returns empty strings rather than null.
			errorText = string.Empty;
			version = string.Empty;
			applicationPath = string.Empty;

			// A fallback log lets the rest of the method write without null checks.
			if (log == null)
				log = new GDocConvLog("");

			try
			{
				RegistryKey l_oParent = null;

				log.WriteLn("Checking PDFCreator installed. System is {0}", GSystemInformation.Is64bitOS ? "x64" : "x86");

				// The view follows the OS bitness, so on x64 the Wow6432Node paths below reach the
				// 32-bit entries explicitly, while the plain paths reach the native ones.
				RegistryKey oRk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GSystemInformation.Is64bitOS ? RegistryView.Registry64 : RegistryView.Registry32);

				// Candidate keys are tried in a fixed order and the first one that opens wins, so
				// reordering changes which installation is reported.
				l_oParent = oRk.OpenSubKey(@"SOFTWARE\Wow6432Node\PDFCreator.net\");
			

				if (l_oParent == null)
				{
					log.WriteLn("registry key 'Wow6432Node\\PDFCreator.net' not found", LogSeverity.Information);
					l_oParent = oRk.OpenSubKey(@"SOFTWARE\PDFCreator.net\");					
				}
				if (l_oParent == null)
				{
					log.WriteLn("registry key 'SOFTWARE\\PDFCreator.net' not found", LogSeverity.Information);
					l_oParent = oRk.OpenSubKey(@"SOFTWARE\pdfforge\PDFCreator\");					
				}
				if (l_oParent == null)
				{
					log.WriteLn("registry key 'pdfforge\\PDFCreator' not found", LogSeverity.Information);
					l_oParent = oRk.OpenSubKey(@"SOFTWARE\Wow6432Node\PDFCreator\");					
				}
				if (l_oParent == null)
				{
					log.WriteLn("registry key 'Wow6432Node\\PDFCreator' not found", LogSeverity.Information);
					l_oParent = oRk.OpenSubKey(@"SOFTWARE\PDFCreator\");					
				}

				if (l_oParent == null)
				{
					log?.WriteLn("PDFCreator is NOT installed", true);
					errorText = GResources.GetResourceText(29550012);
					return false;
				}

				log.WriteLn(String.Format("registry key '{0}' found", l_oParent.Name), LogSeverity.Information);

	
				RegistryKey l_oSub = l_oParent.OpenSubKey("Program");

				log.WriteLn(String.Format("registry key 'Program' {0} found", l_oSub == null ? "NOT" : ""), LogSeverity.Information);

				
				Object l_oValue = null;

				//search in Program branch
				if (l_oSub != null)
				{
					l_oValue = l_oSub.GetValue("ApplicationVersion");

					log.WriteLn(String.Format("Value 'ApplicationVersion' {0}found", l_oValue == null ? "NOT " : ""), LogSeverity.Information);

					if (l_oValue == null)
					{
						log.WriteLn("Value not found. Trying to search for PDFCreator 2", LogSeverity.Information);
						// The Program key had no version, so the pdfforge Program key replaces
						// l_oSub; the application path below is then read from that key, and stays
						// empty if it is missing.
						l_oSub = oRk.OpenSubKey(@"SOFTWARE\pdfforge\PDFCreator\Program\");						
						if (l_oSub != null)
						{
							l_oValue = l_oSub.GetValue("ApplicationVersion");
							log.WriteLn(String.Format("Value 'ApplicationVersion' {0}found", l_oValue == null ? "NOT " : ""), LogSeverity.Information);
						}
					}
				}
				else
				{
					//  PDFCreator3 is not installed, search for PDFCreator2
					l_oSub = oRk.OpenSubKey(@"SOFTWARE\pdfforge\PDFCreator\Program\");

					if (l_oSub != null)
					{
						l_oValue = l_oSub.GetValue("ApplicationVersion");
						log.WriteLn(String.Format("Value 'ApplicationVersion' {0}found", l_oValue == null ? "NOT " : ""), LogSeverity.Information);
					}
				}

				

				// Application path
				if (l_oSub != null)
				{
					object tmp = l_oSub.GetValue("ApplicationPath");

					if (tmp != null)
						applicationPath = tmp.ToString() + @"\PDFCreator.exe";

				}


				// fill version output variable
				if (l_oValue != null)
					version = l_oValue.ToString();
				else
					throw new Exception("Application version not found");

				return true;

				
			}
			catch (Exception ex)
			{
				errorText = ex.Message;
				log.WriteLn("Error searching for PDFCreator registry keys", true);
				return false;
			}

		}
		#endregion

		#region ReadSettingsTimeForPDFCreator
		/// <summary>
		/// A missing or non-numeric setting falls back to 1 second; any parsed integer, including
		/// zero or negative, is used as is.
		/// </summary>
		private void ReadSettingsTimeForPDFCreator(out int l_nTimeOutTimer, out int l_nTimeKillProces)
		{
			if (!int.TryParse(ConfigurationManager.AppSettings["TimeOutTimer"], out l_nTimeOutTimer))
			{
				l_nTimeOutTimer = 1; //sekunda
			}

			if (!int.TryParse(ConfigurationManager.AppSettings["TimeKillProces"], out l_nTimeKillProces))
			{
				l_nTimeKillProces = 1; //sekunda
			}

			m_oLog.WriteLn(string.Format("Cas ukonceni timeru v sekundach: {0}", l_nTimeOutTimer), LogSeverity.Information);
			m_oLog.WriteLn(string.Format("Maximalni doba behu procesu PDFcreator {0}, pak bude killnut.", l_nTimeKillProces), LogSeverity.Information);
		}
		#endregion
	}
}
