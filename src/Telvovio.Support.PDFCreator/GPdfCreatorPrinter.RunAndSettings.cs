using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Telvovio.DocConv.Common;
using Telvovio.General;
using Telvovio.ToPDF.Support;


namespace Telvovio.Support.PDFCreator
{

    /// <summary>
    /// Cisnk pro vypis PDF ze souboru za pouziti pluginu pro PDFCreator/FDFCreator
    /// </summary>
    public partial class GPdfCreatorPrinter : GConversionPlugin, IGExternalConverter
    {
        /// <summary>
        /// Returns false for a missing input file or a failed cStart. Every other failure is
        /// rethrown as an exception. Any PDFCreator process already running is killed, which
        /// cancels its requests. The COM creator is created once and reused; the error object is
        /// created on every call.
        /// </summary>
        private bool RunAndSettingsPDFCreator(System.IO.FileInfo InputFile, string destfile, bool changeAutosave, ref string errortext)
        {
            dynamic tmpOptions;

            try
            {
                if (!InputFile.Exists)
                {
                    errortext = GResources.GetResourceText(29550013, InputFile.Name);
                    return false;
                }

                if (GProcessPDFCreator.IsRunningProcessPDFCreator() > 0)
                {
                    m_oLog.WriteLn("PDFCreator already running before conversion! Killing PDFCreator process, previous requests will be cancelled");
                    GProcessPDFCreator.KillAllProcessPDFCreator(false);
                }

                //vytvoreni instance PDF Creatoru...
                if (m_oCreator == null)
                {
                    m_oLog.WriteLn("Creating instance of clsPDFCreator");
                    try
                    {
                        try
                        {
                            // Tries the ProgID first and falls back to the fixed CLSID.
                            System.Type objectType = Type.GetTypeFromProgID("PDFCreator.clsPDFCreator");
                            m_oCreator = Activator.CreateInstance(objectType);

                        }
                        catch
                        {
                            System.Type objectType = Type.GetTypeFromCLSID(new System.Guid("69189C58-70C4-4DF2-B94D-5D786E9AD513"));
                            m_oCreator = Activator.CreateInstance(objectType);
                        }
                    }
                    catch (Exception e)
                    {
                        throw new GException(
                                                29500001,
                                                29550014,
                                                e //innerexception
                                            );
                    }
                    finally
                    {
                        // Also covers CreateInstance returning null without throwing.
                        if (m_oCreator == null)
                        {
                            throw new GException(
                                                    29500002,
                                                    29550015
                                                );
                        }

                    }
                }

                m_oLog.WriteLn("Creating instance of clsPDFCreatorError");
                try
                {
                    m_pErr = Activator.CreateInstance(Type.GetTypeFromProgID("PDFCreator.clsPDFCreatorError"));
                }
                catch (Exception e)
                {
                    m_oLog.WriteLn("Nepodařilo se vytvořit instanci třídy clsPDFCreatorError: " + e.Message);
                }
                finally
                {
                    // A missing error object is fatal: the failure is logged in the catch and then
                    // thrown from here.
                    if (m_pErr == null)
                    {
                        throw new GException(
                            29500004,
                            29550017
                            );
                    }
                }

                m_oLog.WriteLn("PDFCreator was initialized.");

                m_oLog.WriteLn("Starting timer for catching PDFCreator errors.");
                
                // The error timer is started before cStart, so errors raised during start can be
                // caught.
                InitializeTimer();
                m_oTimerError.Start();

                // The printer starts without processing jobs. It is released later by setting
                // cPrinterStop to false.
                string pdfCreatorParams = "/NoProcessingAtStartup";

                m_oLog.WriteLn("Starting printer");
                if (!m_oCreator.cStart(pdfCreatorParams, true)) //true -> dialog with error
                {
                    m_oLog.WriteLn("Start failed.", true);
                    System.Threading.Thread.Sleep(201);
                    errortext = GResources.GetResourceText(29550018, m_pErr.Number, m_pErr.Description);
                    m_oLog.WriteLn("PDFCreator start failed: Error[" + m_pErr.Number + "]: " + m_pErr.Description, true);
                    return false;
                }
                else
                {
                    m_oLog.WriteLn(string.Format("PdfCreator was started. Current job count: {0}", m_oCreator.cCountOfPrintjobs));

                    foreach (System.Diagnostics.Process oProcessInstance in System.Diagnostics.Process.GetProcessesByName("PDFCreator"))
                    {
                        m_oLog.WriteLn("PDFCreator process Session ID: " + oProcessInstance.SessionId);
                    }
                    
                }	                    
                
                
                // The options object is changed locally and only written back to the creator as a
                // whole by the assignment below.
                tmpOptions = null;
                tmpOptions = m_oCreator.cOptions;

                if (changeAutosave)
                {
                    //nastveni autosave pro vstupni soubor
                    tmpOptions.UseAutosave = 1;
                    tmpOptions.UseAutosaveDirectory = 1;
                    tmpOptions.AutosaveDirectory = InputFile.DirectoryName;
                    tmpOptions.AutosaveFormat = m_cnTypeFilePDF_A;
                    // The base name of destfile, trimmed. pdf2pdfA builds the same name to locate
                    // the result.
                    tmpOptions.AutosaveFilename = System.IO.Path.GetFileNameWithoutExtension(destfile).Trim();
                }

                m_oLog.WriteLn("Setting options");
                m_oCreator.cOptions = tmpOptions;
                
                m_oLog.WriteLn("Clearing printer cache");
                m_oCreator.cClearCache();
                // DefaultPrinterName is overwritten again later by TrySetPdfCreatorAsDefault.
                DefaultPrinterName = GetDefaultPrinter();     
                

                // Leftover jobs are first cleared from the system print queue. Any still present
                // are converted until the queue is empty, and then the printer is stopped again.
                // This leaves the queue empty, which the exactly-one-job wait in pdf2pdfA relies
                // on.
                if (m_oCreator.cCountOfPrintjobs > 0)
                {
                    GPrintCommon.ClearPrintQueue(PDFCreatorPrinterName);
                    if (m_oCreator.cCountOfPrintjobs > 0)
                    {
                        m_oCreator.cPrinterStop = false;

                        m_oLog.WriteLn("PDFCreator printer was started.");

                        while (m_oCreator.cCountOfPrintjobs != 0)
                        {
                            PushZfoButton(null);
                            WaitForPrinting("PDFCreator: the previous documents in the queue were not converted.");
                        }

                        m_oLog.WriteLn("PdfCreator: all previous files were converted.");

                        m_oCreator.cPrinterStop = true;
                    } //end of if (m_oCreator.cCountOfPrintjobs > 0)
                }

                return true;
            }
            catch (Exception e)
            {
                m_oLog.WriteLn("Error running and setting PDFCreator: " + e.Message, true);
                throw new Exception(e.Message, e);
            }
        }
    }
}
