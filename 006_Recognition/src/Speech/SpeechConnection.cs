/*
 * Runs wake-word listening on a microphone through the Microsoft Cognitive Services Speech SDK
 * and, when a keyword is heard, runs one speech recognition and relays the SDK's events as this
 * class's own events. Callers first Initialize, which stores product, version and language and
 * loads the keyword-to-model-file map, then Enable, which picks the microphone and gathers service
 * definitions in the background, then StartKeywordRecognitionAsync. The speech recognizer is
 * created lazily on the first recognition from the definition matching language and product.
 * Keyword listening is stopped while speech is recognized and resumed afterwards. The loaded
 * keyword model doubles as the "keyword recognition started" flag.
 */
using FSLogging;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Recognition.Interfaces;
using Recognition.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using VoiceAssistant.Shared;

namespace Recognition.Speech
{
	internal class SpeechConnection : ISpeechRecognition, IDisposable
	{
		public SpeechConnection() { }

		/// <summary>
		/// Each handler below forwards the SDK's own sender, so subscribers receive the SDK
		/// recognizer as sender, not this object.
		/// </summary>
		public event EventHandler<RecognitionCanceledEventArgs>	KeywordRecognitionCanceled;
		public event EventHandler<RecognizedKeywordEventArgs>	KeywordRecognized;
		public event EventHandler								SessionStarted;
		public event EventHandler								SessionStopped;
		public event EventHandler<RecognitionCanceledEventArgs>	SpeechRecognitionCanceled;
		public event EventHandler								SpeechStartDetected;
		public event EventHandler								SpeechEndDetected;
		public event EventHandler<RecognizedTextEventArgs>		SpeechRecognizing;
		public event EventHandler<RecognizedTextEventArgs>		SpeechRecognized;

		/// <summary>
		/// Blank or null arguments return false and change nothing. After a successful call, later
		/// calls ignore their arguments and return true until Destroy resets the state. The flag is
		/// set even when LoadKeyWords fails, leaving an empty keyword map.
		/// </summary>
		public bool Initialize(
			string productName, 
			System.Version productVersion, 
			string recognitionLanguage
			)
		{
			if(String.IsNullOrWhiteSpace(productName) || (productVersion == null) || String.IsNullOrWhiteSpace(recognitionLanguage)) { return false; }
			if (!_isInitialized)
			{
				_productName			= productName;
				_productVersion			= productVersion;
				_recognitionLanguage	= recognitionLanguage;

				LoadKeyWords();
				_isInitialized			= true;
			}
			return _isInitialized;
		}
		/// <summary>
		/// Clears the process-wide gatherer too, so the next Enable or recognition fetches
		/// definitions again. Recognizers and the microphone are not released here; Dispose calls
		/// Disable first for that.
		/// </summary>
		public bool Destroy()
		{
			_productName			= null;
			_productVersion			= null;
			_recognitionLanguage	= null;
			_keywordList.Clear();
			_isInitialized			= false;

			ServiceDefinitionsGatherer.Instance.Clear();
			
			return true;
		}

		public string	GetLanguage()													=> _recognitionLanguage;
		/// <summary>
		/// Returns a copy of the keys, so changes to the array do not reach the map; order follows
		/// dictionary enumeration.
		/// </summary>
		public string[]	GetAllKeywords()												
		{
			string[] keywords = new string[_keywordList.Keys.Count];
			_keywordList.Keys.CopyTo(keywords, 0);
			return keywords;
		}
		/// <summary>
		/// Calling it again while enabled keeps the existing microphone even if a different
		/// microphoneId is passed. A blank id selects the default microphone.
		/// </summary>
		public bool		Enable(string microphoneId)
		{
			if (_audioConfig != null)
			{
				Logging.FSLogInformation(LogSpeechControl.General, "SpeechConnection - already enabled");
				return true;
			}
			_audioConfig = string.IsNullOrWhiteSpace(microphoneId)
				? AudioConfig.FromDefaultMicrophoneInput()
				: AudioConfig.FromMicrophoneInput(microphoneId);

			// Not awaited, so Enable returns at once; RecognizeOnceAsync gathers synchronously if
			// the gatherer has not finished by then.
			Task.Run(() => GatherServiceDefinitions());
			return true;
		}

		/// <summary>
		/// Chooses the definition whose language and product both match case-insensitively. The
		/// loop does not stop at a match, so the last one wins: with en-US/A, de-DE/A and a second
		/// en-US/A, language "EN-us" and product "a" select the third.
		/// </summary>
		private bool	CreateSpeechRecognizer(List<SpeechEndpointServiceDefinition> speechEndpointServiceDefinitions)
		{
			if (_speechRecognizer != null) { return true; }
			if (_audioConfig == null)
			{
				Logging.FSLogFatal(LogSpeechControl.General, "Failed to create speech recognizer, missing audio configuration.");
				return false;
			}
			if (speechEndpointServiceDefinitions == null)
			{
				Logging.FSLogFatal(LogSpeechControl.General, "Failed to create speech recognizer, missing service definitions.");
				return false;
			}
			SpeechEndpointServiceDefinition speechEndpointServiceDefinition = null;
			foreach (SpeechEndpointServiceDefinition serviceDefinition in speechEndpointServiceDefinitions)
			{
				if (_recognitionLanguage.Equals(serviceDefinition.language,	StringComparison.OrdinalIgnoreCase) &&
					_productName.Equals(serviceDefinition.product,			StringComparison.OrdinalIgnoreCase))
				{ speechEndpointServiceDefinition = serviceDefinition; }
			}
			if (speechEndpointServiceDefinition == null)
			{
				Logging.FSLogError(LogSpeechControl.General, "Cannot find speechEndpoint for current language");
				return false;
			}

			// Only the region is logged; the subscription key is passed to the SDK without being
			// written out.
			Logging.FSLogInformation(LogSpeechControl.General, "SpeechConnection Enable - KeyRegion: " + speechEndpointServiceDefinition.subscriptionKeyRegion);
			SpeechConfig speechConfig = SpeechConfig.FromSubscription(speechEndpointServiceDefinition.subscriptionKey, speechEndpointServiceDefinition.subscriptionKeyRegion);
			speechConfig.SpeechRecognitionLanguage = _recognitionLanguage;
			try
			{
				_speechRecognizer = new SpeechRecognizer(speechConfig, _audioConfig);
			}
			catch (Exception exp)
			{
				ExceptionLogging.Log("Exception", exp);
				DestroySpeechRecognizer();
				return false;
			}
			// These handlers are detached one for one in DestroySpeechRecognizer; both lists must
			// be kept in sync when adding events.
			_speechRecognizer.SpeechStartDetected	+= OnSpeechRecognizerSpeechStartDetected;
			_speechRecognizer.SpeechEndDetected		+= OnSpeechRecognizerSpeechEndDetected;
			_speechRecognizer.Recognizing			+= OnSpeechRecognizerRecognizing;
			_speechRecognizer.Recognized			+= OnSpeechRecognizerRecognized;
			_speechRecognizer.Canceled				+= OnSpeechRecognizerCanceled;
			_speechRecognizer.SessionStarted		+= OnSpeechRecognizerSessionStarted;
			_speechRecognizer.SessionStopped		+= OnSpeechRecognizerSessionStopped;

			return true;
		}
		/// <summary>
		/// Shares the same AudioConfig as the speech recognizer, so both listen to the one
		/// microphone chosen in Enable.
		/// </summary>
		private bool	CreateKeywordRecognizer()
		{
			if (_keywordRecognizer != null) { return true; }
			if (_audioConfig == null)
			{
				Logging.FSLogFatal(LogSpeechControl.General, "Failed to create keyword recognizer, missing audio configuration.");
				return false;
			}
			try
			{
				_keywordRecognizer = new KeywordRecognizer(_audioConfig);
			}
			catch(Exception exp)
			{
				ExceptionLogging.Log("Exception", exp);
				DestroyKeywordRecognizer();
				return false;
			}
			_keywordRecognizer.Recognized	+= OnKeywordRecognizerRecognized;
			_keywordRecognizer.Canceled		+= OnKeywordRecognizerCanceled;

			return true;
		}

		/// <summary>
		/// Clearing the audio config first makes IsEnabled false right away. Product, language and
		/// keywords stay, so Enable can be called again without Initialize.
		/// </summary>
		public bool	Disable()
		{
			_audioConfig = null;
			DestroyKeywordRecognizer();
			DestroySpeechRecognizer();

			return true;
		}
		private void DestroyKeywordRecognizer()
		{
			// Cleared even when no recognizer exists, so IsKeywordRecognitionStarted reports false
			// after this.
			_keywordRecognitionModel		= null;
			if (_keywordRecognizer != null)
			{
				_keywordRecognizer.Recognized	-= OnKeywordRecognizerRecognized;
				_keywordRecognizer.Canceled		-= OnKeywordRecognizerCanceled;
				_keywordRecognizer.Dispose();
				_keywordRecognizer				= null;
			}
		}
		private void DestroySpeechRecognizer()
		{
			if (_speechRecognizer != null)
			{
				_speechRecognizer.SpeechStartDetected	-= OnSpeechRecognizerSpeechStartDetected;
				_speechRecognizer.SpeechEndDetected		-= OnSpeechRecognizerSpeechEndDetected;
				_speechRecognizer.Recognizing			-= OnSpeechRecognizerRecognizing;
				_speechRecognizer.Recognized			-= OnSpeechRecognizerRecognized;
				_speechRecognizer.Canceled				-= OnSpeechRecognizerCanceled;
				_speechRecognizer.SessionStarted		-= OnSpeechRecognizerSessionStarted;
				_speechRecognizer.SessionStopped		-= OnSpeechRecognizerSessionStopped;
				// Blocks until the stop completes; stop errors are already logged inside
				// StopRecognizeOnceAsync. A dispose exception is logged and the field is still
				// cleared.
				try
				{
					StopRecognizeOnceAsync().Wait();
					_speechRecognizer.Dispose();
				}
				catch (Exception exp)
				{
					ExceptionLogging.Log("Exception", exp);
				}
				_speechRecognizer = null;
			}
		}

		public bool	IsEnabled()	=> _audioConfig != null;

		/// <summary>
		/// Results do not come back from this task; they arrive through SpeechRecognized and the
		/// other relayed events. An empty definition list reports KeyServiceError. A recognizer
		/// that could not be created, for example when no definition matches the language, reports
		/// RuntimeError. So does an exception during recognition. SpeechRecognitionCanceled is
		/// raised at most once per call.
		/// </summary>
		public async Task RecognizeOnceAsync()
		{
			CancellationErrors cancellationError = CancellationErrors.NoError;
			if (_speechRecognizer == null)
			{
				GatherServiceDefinitions();
				List<SpeechEndpointServiceDefinition> definitions = ServiceDefinitionsGatherer.Instance.GetSpeechServiceDefinitions();
				if ((definitions == null) || !definitions.Any())
				{ 
					Logging.FSLogFatal(LogSpeechControl.General, "No Speech definitions found anywhere.");
					cancellationError = CancellationErrors.KeyServiceError;
				}
				else
				{ CreateSpeechRecognizer(definitions); }
			}
			if (cancellationError == CancellationErrors.NoError)
			{
				if (_speechRecognizer != null)
				{
					try
					{
						// The keyword recognizer is stopped before speech recognition starts on
						// the shared microphone. The model is kept so listening can resume below.
						await InternalStopKeywordRecognitionAsync().ConfigureAwait(false);
						await _speechRecognizer.RecognizeOnceAsync().ConfigureAwait(false);
					}
					catch (Exception exp)
					{
						ExceptionLogging.Log("Exception", exp);
						cancellationError = CancellationErrors.RuntimeError;
					}
				}
				else { cancellationError = CancellationErrors.RuntimeError; }
			}
			if (cancellationError != CancellationErrors.NoError)
			{ SpeechRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(cancellationError)); }

			// Runs whatever the outcome, but only restarts listening if a keyword model is loaded.
			// It is not awaited, so this method finishes once the restart is under way; its
			// exceptions are caught inside.
			InternalStartKeywordRecognizeAsync();
		}
		/// <summary>
		/// Errors are logged, not rethrown, so callers such as DestroySpeechRecognizer can wait on
		/// it without catching.
		/// </summary>
		public async Task StopRecognizeOnceAsync()
		{
			if (_speechRecognizer != null)
			{
				try
				{ await _speechRecognizer.StopContinuousRecognitionAsync().ConfigureAwait(false); }
				catch (Exception exp) { ExceptionLogging.Log("Exception", exp); }
			}
		}

		/// <summary>
		/// Creates the keyword recognizer if needed, then resolves the model file from the map:
		/// keyword "Computer" mapped to "computer.table" loads &lt;assembly
		/// dir&gt;/Keywords/computer.table. An unknown name, a missing keywords path or a missing
		/// file returns after logging, leaving the previous model in place. Assigning the model
		/// marks keyword recognition as started.
		/// </summary>
		public async Task StartKeywordRecognitionAsync(string keywordName)
		{
			CreateKeywordRecognizer();
			if (_keywordRecognizer != null)
			{
				if ((keywordName == null) || !_keywordList.ContainsKey(keywordName))
				{ Logging.FSLogFatal(LogSpeechControl.General, "Unexepcted keyword.", keywordName); return; }

				// _keywordsPath is null when Keywords.xml was missing at Initialize, which makes
				// this return silently.
				if (String.IsNullOrWhiteSpace(_keywordsPath)) { return ; }
				string keywordFile = Path.Combine(_keywordsPath, _keywordList[keywordName]);
				if (!File.Exists(keywordFile)) 
				{ Logging.FSLogFatal(LogSpeechControl.General, "Keyword file does not exist.", keywordFile); return; }

				_keywordRecognitionModel = KeywordRecognitionModel.FromFile(keywordFile);
				if (_keywordRecognitionModel == null)
				{ Logging.FSLogFatal(LogSpeechControl.General, "KeywordRecognitionModel.FromFile() returns null.", keywordFile); return; }

				await InternalStartKeywordRecognizeAsync().ConfigureAwait(false);
			}
		}
		/// <summary>
		/// Clears the model before stopping, which keeps the restarts in RecognizeOnceAsync and the
		/// ignore path from resuming listening. The recognizer object is kept for reuse.
		/// </summary>
		public async Task StopKeywordRecognitionAsync()
		{ 
			if ((_keywordRecognizer != null) && (_keywordRecognitionModel != null))
			{
				_keywordRecognitionModel = null;
				try
				{ await _keywordRecognizer.StopRecognitionAsync().ConfigureAwait(false); }
				catch (Exception exp) { ExceptionLogging.Log("StopKeywordRecognition", exp); }
		}
		}
		/// <summary>
		/// True while a model is loaded, including while listening is paused for speech
		/// recognition.
		/// </summary>
		public bool IsKeywordRecognitionStarted() => _keywordRecognitionModel != null;

		/// <summary>
		/// Both internal helpers do nothing without a model. Unlike the public stop, they leave the
		/// model set so listening can be resumed.
		/// </summary>
		private async Task InternalStartKeywordRecognizeAsync()
		{
			if ((_keywordRecognizer != null) && (_keywordRecognitionModel != null))
			{
				try
				{ await _keywordRecognizer.RecognizeOnceAsync(_keywordRecognitionModel).ConfigureAwait(false); }
				catch (Exception exp) { ExceptionLogging.Log("StartKeywordRecognizeAsync", exp); }
			}
		}
		private async Task InternalStopKeywordRecognitionAsync()
		{
			if ((_keywordRecognizer != null) && (_keywordRecognitionModel != null))
			{
				try
				{ await _keywordRecognizer.StopRecognitionAsync().ConfigureAwait(false); }
				catch (Exception exp) { ExceptionLogging.Log("StopKeywordRecognitionAsync", exp); }
			}
		}
		/// <summary>
		/// Reads Keywords.xml from the Keywords folder beside the executing assembly. _keywordsPath
		/// is cleared only when the file is missing; a load failure keeps the path and leaves the
		/// map empty.
		/// </summary>
		private bool LoadKeyWords()
		{
			_keywordList.Clear();

			_keywordsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _keywordsDir);
			string configPath = Path.Combine(_keywordsPath, _keywordsConfigFile);

			if (!File.Exists(configPath))
			{
				Logging.FSLogFatal(LogSpeechControl.General, "SpeechControl configuration file does not exist. ", configPath);
				_keywordsPath = null;
				return false; 
			}
			XmlDocument configDoc = new XmlDocument();
			try { configDoc.Load(configPath); }
			catch (Exception exp) 
			{ 
				Logging.FSLogFatal(LogSpeechControl.General, "SpeechControl configuration file is not loaded", exp.ToString());
				return false; 
			}
			if (configDoc.DocumentElement == null) 
			{ return false; }

			// The leading // matches Keyword elements under any Keywords element in the document,
			// not only under the root.
			foreach (XmlNode keywordNode in configDoc.DocumentElement.SelectNodes("//Keywords/Keyword"))
			{
				XmlNode nameNode = keywordNode.Attributes.GetNamedItem("Name");
				XmlNode fileNode = keywordNode.Attributes.GetNamedItem("File");

				string key = nameNode?.Value;
				string value = fileNode?.Value;
				// Entries missing a Name or File, or with blank values, are skipped.
				if (String.IsNullOrWhiteSpace(key) || String.IsNullOrWhiteSpace(value)) { continue; }
				// The first entry for a name wins: Name="A" File="x" followed by Name="A" File="y"
				// maps A to x. Names are compared case-sensitively.
				if (!_keywordList.ContainsKey(key)) { _keywordList.Add(key, value); }
			}
			return true;
		}
		/// <summary>
		/// The gatherer is a shared singleton, so only the first caller per process fetches
		/// definitions until Destroy clears it.
		/// </summary>
		private void GatherServiceDefinitions()
		{
			if (!ServiceDefinitionsGatherer.Instance.HasGathered)
			{ ServiceDefinitionsGatherer.Instance.GatherFromKeyService(_productName, _productVersion, _recognitionLanguage); }
		}

		/// <summary>
		/// Subscribers can set IgnoreRecognize to resume wake-word listening instead of starting
		/// speech recognition. Otherwise recognition runs on the thread pool, so this handler
		/// returns without waiting for it.
		/// </summary>
		private void OnKeywordRecognizerRecognized(object sender, KeywordRecognitionEventArgs e)
		{
			if ((e == null) || (e.Result == null)) { return; }

			Logging.FSLog(LogSpeechControl.General, "OnKeywordRecognizerRecognized: " + e?.ToString());
			RecognizedKeywordEventArgs evnt = new RecognizedKeywordEventArgs(e.Result.Text, e.Result.Duration);
			KeywordRecognized?.Invoke(sender, evnt);
			if (evnt.IgnoreRecognize)
			{
				Logging.FSLog(LogSpeechControl.General, "Wake word is recognized, but client has requested to ignore.");
				InternalStartKeywordRecognizeAsync();
			}
			else { Task.Run(() => RecognizeOnceAsync()); }
		}
		private void OnKeywordRecognizerCanceled(object sender, SpeechRecognitionCanceledEventArgs e)
		{
			Logging.FSLog(LogSpeechControl.General, "OnKeywordRecognizerCanceled: " + e?.ToString());
			// A null argument is reported as RuntimeError.
			CancellationErrors error = CancellationErrorCodeConverter.ToCancellationErrors(e?.ErrorCode ?? CancellationErrorCode.RuntimeError);
			KeywordRecognitionCanceled?.Invoke(sender, new RecognitionCanceledEventArgs(error));
		}

		private void OnSpeechRecognizerSessionStarted(object sender, SessionEventArgs e)
		{
			Logging.FSLog(LogSpeechControl.General, "OnSpeechRecognizerSessionStarted: " + e?.ToString());
			SessionStarted?.Invoke(sender, EventArgs.Empty);
		}
		private void OnSpeechRecognizerSessionStopped(object sender, SessionEventArgs e)
		{
			Logging.FSLog(LogSpeechControl.General, "OnSpeechRecognizerSessionStopped: " + e?.ToString());
			SessionStopped?.Invoke(sender, EventArgs.Empty);
		}
		private void OnSpeechRecognizerCanceled(object sender, SpeechRecognitionCanceledEventArgs e)
		{
			Logging.FSLog(LogSpeechControl.General, "OnSpeechRecognizerCanceled: " + e?.ToString());
			CancellationErrors error = CancellationErrorCodeConverter.ToCancellationErrors(e?.ErrorCode ?? CancellationErrorCode.RuntimeError);
			SpeechRecognitionCanceled?.Invoke(sender, new RecognitionCanceledEventArgs(error));
		}
		private void OnSpeechRecognizerRecognized(object sender, SpeechRecognitionEventArgs e)
		{
			if ((e == null) || (e.Result == null)) { return; }

			Logging.FSLog(LogSpeechControl.General, "OnSpeechRecognizerRecognized: " + e?.ToString());
			SpeechRecognized?.Invoke(sender, new RecognizedTextEventArgs(e.Result.Text, e.Result.Duration));
		}
		private void OnSpeechRecognizerRecognizing(object sender, SpeechRecognitionEventArgs e)
		{
			if ((e == null) || (e.Result == null)) { return; }

			Logging.FSLog(LogSpeechControl.General, "OnSpeechRecognizerRecognizing: " + e?.ToString());
			SpeechRecognizing?.Invoke(sender, new RecognizedTextEventArgs(e.Result.Text, e.Result.Duration));
		}
		/// <summary>
		/// Forwards the SDK's RecognitionEventArgs through a plain EventHandler, so subscribers
		/// must cast to read its fields.
		/// </summary>
		private void OnSpeechRecognizerSpeechStartDetected(object sender, RecognitionEventArgs e)
		{
			Logging.FSLog(LogSpeechControl.General, "OnSpeechRecognizerSpeechStartDetected: " + e?.ToString());
			SpeechStartDetected?.Invoke(sender, e);
		}
		private void OnSpeechRecognizerSpeechEndDetected(object sender, RecognitionEventArgs e)
		{
			Logging.FSLog(LogSpeechControl.General, "OnSpeechRecognizerSpeechEndDetected: " + e?.ToString());
			SpeechEndDetected?.Invoke(sender, e);
		}

		/// <summary>
		/// Dispose releases the microphone and recognizers, then resets configuration and the shared
		/// gatherer.
		/// </summary>
		public void Dispose() { Disable(); Destroy(); }

		private const string										_keywordsDir = "Keywords";
		private const string										_keywordsConfigFile = "Keywords.xml";
		/// <summary>
		/// Maps keyword name to model file name relative to _keywordsPath, filled by LoadKeyWords
		/// and cleared by Destroy.
		/// </summary>
		private readonly Dictionary<string, string>					_keywordList = new Dictionary<string, string>();
		private bool												_isInitialized;
		private string												_productName;
		private Version												_productVersion;
		private string												_recognitionLanguage;
		/// <summary>
		/// Non-null means enabled; both recognizers are built on this microphone configuration.
		/// </summary>
		private AudioConfig											_audioConfig;
		private SpeechRecognizer									_speechRecognizer;
		private KeywordRecognizer									_keywordRecognizer;
		/// <summary>
		/// Non-null both holds the model to listen for and marks keyword recognition as started.
		/// </summary>
		private KeywordRecognitionModel								_keywordRecognitionModel;
		private string												_keywordsPath;
	}
}
