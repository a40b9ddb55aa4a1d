/*
 * Turns an unhandled exception into a crash report and then ends the process. It gathers
 * environment details, the exception and its inner exception, stack frames, exception data and
 * reflected public properties, then closes the logger and appends the application log file. The
 * report is written to the first free ErrorN.Log in the local application data folder and posted
 * as form fields to a remote error-report page; then the user sees an error box and the process
 * exits with code -1. Several steps have their own try/catch, so a failure in one does not stop
 * the later ones.
 */
using Reactivo.GUI;
using ValneVio;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using ValneVio.SystemUtils.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace Reactivo {
  class ExceptionHandler {
    public ExceptionHandler() {
    }

    public static void ProcessException(Exception ex) {
      // The capacity of 1000 characters is only a starting size; the builder grows as the report
      // expands.
      StringBuilder strb = new StringBuilder(1000);

      strb.AppendLine("OSVersion: " + Environment.OSVersion.ToString());
      strb.AppendLine("Monitor size: " + SystemInformation.PrimaryMonitorSize.ToString());
      strb.AppendLine(AppEnvironment.GetPrimaryName() + ", Product Version: " + Application.ProductVersion);
      strb.AppendLine("Application Execution Time: " + DateTime.Now.ToString());
      strb.AppendLine("Exception Type: " + ex.ToString());
      strb.AppendLine("Exception Message: " + ex.Message);
      strb.AppendLine("Exception Source: " + ex.Source);
      strb.AppendLine("Exception Stack Trace: " + ex.StackTrace);

      // Passing true requests file and line information, which is present only when symbol files
      // are available.
      StackTrace st = new StackTrace(ex, true);
      StackFrame[] sfs = st.GetFrames();
      for (int i = 0; i < sfs.Length; i++)
        strb.AppendLine("Stack Frame #" + (i + 1) + ": " + sfs[i].ToString());

      if (ex.Data != null) {
        strb.AppendLine("Exception Data:");
        for (int i = 0; i < ex.Data.Count; i++) {
          if (ex.Data[i] != null)
            strb.AppendLine(ex.Data[i].ToString());
        }
      }

      // A second trace of the same exception lists each frame's line and column; these are 0 when
      // no symbol information is found.
      StackTrace t = new StackTrace(ex, true);
      strb.AppendLine("# of stack frames: " + t.FrameCount);
      for (int i = 0; i < t.FrameCount; i++) {
        strb.AppendLine("- Stack frame " + (i + 1));
        strb.AppendLine("  - Line #" + t.GetFrame(i).GetFileLineNumber());
        strb.AppendLine("  - Column #" + t.GetFrame(i).GetFileColumnNumber());
      }
      strb.AppendLine("Help Link: ");
      strb.AppendLine(ex.HelpLink);
      strb.AppendLine();
      try {
        if (ex.InnerException != null) {
          strb.AppendLine();
          strb.AppendLine("INNER EXCEPTION:");
          strb.AppendLine("Inner Exception Type: " + ex.InnerException.ToString());
          strb.AppendLine("Inner Exception Message: " + ex.InnerException.Message);
          strb.AppendLine("Inner Exception Source: " + ex.InnerException.Source);
          strb.AppendLine("Inner Exception Stack Trace: " + ex.InnerException.StackTrace);
          // A ReflectionTypeLoadException keeps its per-type loader errors in LoaderExceptions,
          // which are listed one by one here.
          if (ex.InnerException is System.Reflection.ReflectionTypeLoadException) {
            strb.AppendLine();
            strb.AppendLine("ReflectionTypeLoadException loader exceptions:");
            foreach (Exception exSub in ((System.Reflection.ReflectionTypeLoadException)ex.InnerException).LoaderExceptions) {
              strb.AppendLine(exSub.ToString());
            }
          }
        }
        // Reflection in order to get the public properties of the exception.
        PropertyInfo[] arrayPropertyInfos = ex.GetType().GetProperties();
        strb.AppendLine();
        strb.AppendLine("Number of Property Informations: " + arrayPropertyInfos.Length);
        strb.AppendLine();
        for (int i = 0; i < arrayPropertyInfos.Length; i++) {
          object value = arrayPropertyInfos[i].GetValue(ex, null);
          if (value != null) {
            strb.AppendLine(arrayPropertyInfos[i].Name + ": " + value.ToString());
            if (arrayPropertyInfos[i].Name == "LoaderExceptions") {
              strb.AppendLine("Loader Exceptions:");
              foreach (Exception exSub in ((Exception[])value)) {
                strb.AppendLine("Exception: " + exSub.ToString());
              }
            }
          }
        }
        // An exception thrown while reading a property ends this block early, leaving the
        // remaining properties out of the report.
        strb.AppendLine();
        strb.AppendLine("Other usual Exception Properties:");
      } catch (Exception exc) {
        // Ignore all exceptions in this nested try block.
      }
      // The logger is closed before its file is read below, so it no longer writes to the file
      // while the file is copied into the report.
      EZLogger.CloseLogFileAndLogger();
      strb.AppendLine();
      strb.AppendLine("Log data:");

      try {
        // A read failure, such as a missing log file, only drops the log section.
        using (StreamReader sr = new StreamReader(AppEnvironment.GetLogFilePath())) {
          String line;
          // Read and display lines from the file until the end of 
          // the file is reached.
          while ((line = sr.ReadLine()) != null) {
            strb.AppendLine(line);
          }
        }
      } catch (Exception exc) {
        // Ignore all exceptions in this nested try block.
      }

      // Local store
      string pathCombined = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + AppEnvironment.GetPrimaryName() + "\\";
      // Picks the first unused number: if Error1.Log and Error2.Log exist, the report goes to
      // Error3.Log.
      int errorNumber = 1;
      while (File.Exists(pathCombined + string.Format("Error{0}", errorNumber) + ".Log")) {
        errorNumber++;
      }
      pathCombined = pathCombined + string.Format("Error{0}", errorNumber) + ".Log";

      try {
        // Opened in overwrite mode, though the name was chosen as unused, so a new file is
        // created.
        StreamWriter log = new StreamWriter(pathCombined, false);
        log.WriteLine();
        log.WriteLine("Exception occured at the time: " + DateTime.Now.ToString());
        log.Write(strb);
        log.Close();
      } catch (Exception f_ex) {
        // Ignore all exceptions in this nested try block.
      }
      // Send to remote
      try {
        // SendPHPRequest returns true once the upload completes; a network or server failure
        // throws and is caught here, and the message box below still appears.
        if (SendPHPRequest(ex.GetType().ToString(), strb.ToString(0, strb.Length)) == false)
          return; // Do not show anything, but send it back. The owner will decide about the correct action.
      } catch (Exception ex2) {
        // Ignore all exceptions in this nested try block.
      }
      // Shown after the report is stored and the send has been attempted; Environment.Exit then
      // ends the process with a non-zero exit code, so control does not return to the caller.
      MessageBoxUtils.ShowErrorInfo(AppEnvironment.WhoopsMessage + "\n\n" + "Might have occurred unexpected error in " + AppEnvironment.GetPrimaryName() + ". Please see log file(" + AppEnvironment.GetPrimaryName() + ").", AppEnvironment.GetPrimaryName() + " is going down");
      Environment.Exit(-1);
    }

    /// <summary>
    /// Posts the report as a form with AppName, ERRORNAME and ERRORLOG fields, the report text
    /// first passed through EncodeStringForHTML.
    /// </summary>
    private static bool SendPHPRequest(string errorName, string whatToSend) {
      using (WebClient client = new WebClient()) {
        whatToSend = UnhandledExceptionUtils.EncodeStringForHTML(whatToSend);
        // With Expect100Continue off, the POST body is sent with the headers instead of waiting
        // for a 100-Continue reply; this setting applies to the whole process.
        ServicePointManager.Expect100Continue = false;
        NameValueCollection nvc = new NameValueCollection(5);
        nvc.Add("AppName", AppEnvironment.GetPrimaryName());
        nvc.Add("ERRORNAME", errorName);
        nvc.Add("ERRORLOG", whatToSend);
        Uri uriRemote = new Uri("http://reports.example/ShowError/showerrors.php");
        EZLogger.Info("Sending error to remote host: " + uriRemote.ToString());
        // UploadValues sends the fields as an application/x-www-form-urlencoded POST and throws
        // WebException on failure.
        var response = client.UploadValues(uriRemote, nvc);
      }
      return true;
    }
  }
}
