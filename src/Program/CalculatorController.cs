/*
 * Runs a small calculator window that keeps the typed operand as text, a running double result and
 * one pending operator. It evaluates left to right each time an operator or equals is pressed,
 * with no precedence. Button handlers play a click sound, edit that state and refresh a display of
 * at most eight characters. An operand may carry one E for a base-ten exponent, which is parsed
 * separately. A ThemeHandler created in Start and cleaned up in DidCallOnDestroy feeds theme
 * events to ApplyTheme, which recolors the lower border.
 */
using System;
using System.Globalization;
using Audio;
using Event;
using SODefinitions;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;

namespace Program
{
    public class CalculatorController : SoftwareController, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [Header("UI References")]
        [SerializeField] private TMP_Text displayText;
        [SerializeField] private Image lowerBorderImage;
        [SerializeField] private WindowController windowController;
        
        /// <summary>
        /// Holds the digits as typed, or the formatted last result after Calculate. isNewInput
        /// decides whether the next digit replaces this text.
        /// </summary>
        private System.Text.StringBuilder currentInput = new System.Text.StringBuilder();
        /// <summary>
        /// An empty string means no operator is pending.
        /// </summary>
        private string currentOperator = "";
        private double currentResult = 0;
        /// <summary>
        /// Set once an E is appended so a second E is refused. Cleared whenever the input becomes a
        /// plain number again.
        /// </summary>
        private bool eMode = false;
        private bool isNewInput = true;
        protected ThemeHandler themeHandler;

        public override async void ConfigureDefaultState()
        {
            // The title is awaited before SetupAndFocusWindow, so the window is set up only once
            // the localized text arrives.
            string titleText = await LocalizationUtils.GetLocalizedSoftwareString("NextSum_Title");
            windowController.SetupAndFocusWindow(titleText, DESoftwareType.Calculator, "soft_NextSum");
            OnClearButtonPressed(false);
            windowController.FinalizeFirstTimeSpawning();
        }

        void Start()
        {
            OnClearButtonPressed(false);
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }
        
        public override void DidCallOnDestroy()
        {
            themeHandler?.Cleanup();
        }

        public void OnNumberButtonPressed(string number)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.nextSumButtonClick);
            // After an operator, equals or clear, the first digit replaces the shown text instead
            // of appending to it. For example, a result of 12 followed by 3 shows 3, not 123.
            if (isNewInput)
            {
                currentInput.Clear();
                isNewInput = false;
            }
            currentInput.Append(number);
            UpdateDisplay();
        }

        public void OnDecimalPointPressed()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.nextSumButtonClick);
            if (isNewInput)
            {
                currentInput.Clear();
                isNewInput = false;
            }
            // Allows only one decimal point per operand, and a leading point becomes "0.".
            if (!currentInput.ToString().Contains("."))
            {
                if (currentInput.Length == 0)
                {
                    currentInput.Append("0");
                }
                currentInput.Append(".");
            }
            UpdateDisplay();
        }

        public void OnOperatorButtonPressed(string op)
        {
            AudioController.PlayOneShot(FMODEvents.Instance.nextSumButtonClick);
            // With an operand typed and an operator pending, the pending operation runs first. For
            // example, 2 + 3 then * computes 5 before storing *. With no operator pending, the
            // operand becomes the result and the input is cleared.
            if (currentInput.Length > 0)
            {
                if (currentOperator != "" && !isNewInput)
                {
                    Calculate();
                }
                else if (currentOperator == "")
                {
                    currentResult = ParseInput(currentInput.ToString());
                    currentInput.Clear();
                    eMode = false;
                }
                currentOperator = op;
                // Makes the next digit start a fresh operand.
                isNewInput = true;
            }
            else if (currentOperator != "")
            {
                currentOperator = op;
            }
        }

        public void OnEqualsButtonPressed()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.nextSumButtonClick);
            // Equals with nothing typed does nothing. Otherwise the pending operation runs, the
            // operator is dropped, and the result stays in currentInput so it can seed the next
            // operator.
            if (currentInput.Length > 0)
            {
                Calculate();
                currentOperator = "";
                isNewInput = true;
            }
        }

        public void OnClearButtonPressed(bool withSFX = true)
        {
            if (withSFX)
                AudioController.PlayOneShot(FMODEvents.Instance.nextSumButtonClick);
            currentInput.Clear();
            currentResult = 0;
            currentOperator = "";
            isNewInput = true;
            eMode = false;
            UpdateDisplay();
        }

        public void OnEButtonPressed()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.nextSumButtonClick);
            // Only one E is allowed per operand. It is appended even to an empty input, which
            // ParseInput then reads as 0.
            if (!eMode)
            {
                currentInput.Append("E");
                eMode = true;
                UpdateDisplay();
            }
        }

        /// <summary>
        /// This is not using math parser because these simple calculations don't need a library
        /// </summary>
        private void Calculate()
        {
            var inputValue = ParseInput(currentInput.ToString());
            
            if (currentOperator == "")
            {
                currentResult = inputValue;
            }
            else
            {
                // An operator string outside the four cases leaves currentResult unchanged.
                switch (currentOperator)
                {
                    case "+":
                        currentResult += inputValue;
                        break;
                    case "-":
                        currentResult -= inputValue;
                        break;
                    case "*":
                        currentResult *= inputValue;
                        break;
                    case "/":
                        if (inputValue != 0)
                            currentResult /= inputValue;
                        else
                            currentResult = 0; // Division by zero
                        break;
                }
            }
            
            currentInput.Clear();
            // The result is written back as invariant-culture text so it displays and re-parses
            // like typed input. For example, 7 * 6 stores "42".
            currentInput.Append(currentResult.ToString(CultureInfo.InvariantCulture));
            eMode = false; // Reset E mode after calculation
            UpdateDisplay();
        }

        private double ParseInput(string input)
        {
            // Splits on E and returns mantissa times ten to the exponent, with the power computed
            // in float. For example, "2.5E3" gives 2500. A bare E or a missing exponent fails to
            // parse and returns 0.
            if (input.Contains("E"))
            {
                var parts = input.Split('E');
                if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double mantissa) && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double exponent))
                {
                    return mantissa * Mathf.Pow(10, (float)exponent);
                }
                return 0;
            }
            
            // The invariant culture keeps "." as the decimal separator whatever the system locale
            // is.
            if (double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }
            
            return 0;
        }

        private void UpdateDisplay()
        {
            // An empty input, as after clear, falls back to the stored result, which is 0 then.
            if (currentInput.Length > 0)
            {
                displayText.text = TruncateTo8Characters(currentInput.ToString());
            }
            else
            {
                displayText.text = TruncateTo8Characters(currentResult.ToString(CultureInfo.InvariantCulture));
            }
        }

        private string TruncateTo8Characters(string input)
        {
            // Strings of eight characters or fewer pass through untouched.
            if (input.Length <= 8)
                return input;
            
            if (double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                // The magnitude checks use float, so values of 1e8 or more, or below 0.0001
                // including 0, switch to scientific notation.
                if (Mathf.Abs((float)value) >= 1e8f || Mathf.Abs((float)value) < 0.0001f)
                {
                    // Use scientific notation for very large or very small numbers
                    string sci = value.ToString("0.#####E+0", CultureInfo.InvariantCulture);
                    int ePos = sci.IndexOf('E');
                    if (ePos < 0)
                        return sci.Substring(0, Mathf.Min(8, sci.Length));
                    string exp = sci.Substring(ePos);
                    string mant = sci.Substring(0, ePos);
                    // Keeps as much mantissa as fits beside the exponent, but at least one
                    // character, and drops a dangling point. For example, 123456789 formats as
                    // "1.23457E+8" and becomes "1.234" + "E+8".
                    return mant.Substring(0, Mathf.Max(1, Mathf.Min(mant.Length, 8 - exp.Length))).TrimEnd('.') + exp;
                }
                else
                {
                    // Format with limited decimal places
                    string formatted = value.ToString("0.#######", CultureInfo.InvariantCulture);
                    // Cuts without rounding again. For example, 3.14159265 formats as 3.1415927
                    // and is cut to 3.141592.
                    return formatted.Substring(0, Mathf.Min(8, formatted.Length));
                }
            }
            
            // Text that does not parse, such as an operand ending in E, is cut to its first eight
            // characters.
            return input.Substring(0, 8);
        }
        
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            // Skips recoloring when no border image is assigned.
            if (!lowerBorderImage) return;
            lowerBorderImage.color = deTheme.SecondarySeparator;
        }
    }
}
