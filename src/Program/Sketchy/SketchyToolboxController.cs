/*
 * Drives the drawing program's side toolbox. Tool, stroke-width, shape and color buttons write the
 * chosen tool, width and color into the canvas controller and highlight the pressed button. Awake
 * wires every tool, width and shape button plus nine always-available colors. Start then either
 * locks seven further colors behind splash sprites or wires them too. The selection state (tool,
 * shape and last color) lives here and can be read through two getters. Tool, width and shape
 * selection read currentTheme, so ApplyTheme must have run first. SetSketchyMode applies per-mode
 * defaults and disables buttons for the puzzle modes.
 */
using System;
using Event;
using Progress;
using Progress.SaveData;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Program.Sketchy
{
    public class SketchyToolboxController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [Header("General References")]
        [SerializeField] private Sprite selectedOutlineImage;
        [SerializeField] private Image paletteBackgroundImage;
        [SerializeField] private Image toolboxBackgroundImage;
        [SerializeField] private Image shapeBackgroundImage;
        [SerializeField] private Image colorsBackgroundImage;
        [SerializeField] private SketchyCanvasController sketchyCanvasController;
        [SerializeField] private Image sideBarBackgroundImage;
        [SerializeField] private Image shapeLowerBorderImage;
        [SerializeField] private Image paletteLowerBorderImage;
        [SerializeField] private Image toolboxLowerBorderImage;
        [SerializeField] private Image colorsLowerBorderImage;
        [Header("Color Palette References")]
        [SerializeField] private SketchyColorButtonController redButton;
        [SerializeField] private SketchyColorButtonController salmonButton;
        [SerializeField] private SketchyColorButtonController orangeButton;
        [SerializeField] private SketchyColorButtonController brownButton;
        [SerializeField] private SketchyColorButtonController yellowButton;
        [SerializeField] private SketchyColorButtonController oliveGreenButton;
        [SerializeField] private SketchyColorButtonController lightGreenButton;
        [SerializeField] private SketchyColorButtonController darkGreenButton;
        [SerializeField] private SketchyColorButtonController lightBlueButton;
        [SerializeField] private SketchyColorButtonController blueButton;
        [SerializeField] private SketchyColorButtonController darkPurpleButton;
        [SerializeField] private SketchyColorButtonController lightPurpleButton;
        [SerializeField] private SketchyColorButtonController magentaButton;
        [SerializeField] private SketchyColorButtonController grayButton;
        [SerializeField] private SketchyColorButtonController whiteButton;
        [SerializeField] private SketchyColorButtonController blackButton;
        [Header("Toolbox References")]
        [SerializeField] private Button penTool;
        [SerializeField] private Button eraserTool;
        [SerializeField] private Button fillTool;
        [SerializeField] private Button airBrushTool;
        [SerializeField] private Button smallStrokeTool;
        [SerializeField] private Button mediumStrokeTool;
        [SerializeField] private Button largeStrokeTool;
        [Header("Shapes References")]
        [SerializeField] private Button squareShape;
        [SerializeField] private Button triangleShape;
        [SerializeField] private Button trapeziumShape;
        [SerializeField] private Button starShape;
        /// <summary>
        /// These seven splash sprites are shown over the seven locked color buttons when Start
        /// finds that not all colors are available.
        /// </summary>
        [SerializeField] private Sprite salmonSplashImage;
        [SerializeField] private Sprite lightBlueSplashImage;
        [SerializeField] private Sprite oliveGreenSplashImage;
        [SerializeField] private Sprite lightPurpleSplashImage;
        [SerializeField] private Sprite darkGreenSplashImage;
        [SerializeField] private Sprite graySplashImage;
        [SerializeField] private Sprite brownSplashImage;
        /// <summary>
        /// lastSelectedColor keeps the last chosen color even while the eraser is active, so
        /// switching back to any drawing tool restores it.
        /// </summary>
        private DESketchyTool currentSelectedTool;
        private DESketchyShapeType currentSelectedShape;
        private Color lastSelectedColor;
        private DETheme currentTheme;
        private ThemeHandler themeHandler;
        /// <summary>
        /// Images of the highlighted tool and stroke buttons are remembered so ApplyTheme can
        /// repaint them in the new theme's PrimaryActive color after resetting all buttons.
        /// </summary>
        private Image currentSelectedToolImage;
        private Image currentSelectedColorImage;
        private Image currentSelectedStokeImage;

        private void Awake()
        {
            // The handler is created and initialized in Awake and cleaned up in OnDestroy.
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            
            // The small, medium and large buttons map to widths 2, 4 and 8, which SetStrokeWidth
            // writes straight into the canvas's strokeWidth.
            smallStrokeTool.onClick.AddListener(() =>
            {
                SetStrokeWidth(smallStrokeTool, 2);
            });
            
            mediumStrokeTool.onClick.AddListener(() =>
            {
                SetStrokeWidth(mediumStrokeTool, 4);
            });
            
            largeStrokeTool.onClick.AddListener(() =>
            {
                SetStrokeWidth(largeStrokeTool, 8);
            });
            
            // Tool buttons go through SetTool, which also clears any shape selection and picks the
            // stroke color for that tool.
            penTool.onClick.AddListener(() =>
            {
                SetTool(penTool, DESketchyTool.Pen);
            });
            
            eraserTool.onClick.AddListener(() =>
            {
                SetTool(eraserTool, DESketchyTool.Eraser);
            });
            
            airBrushTool.onClick.AddListener(() =>
            {
                SetTool(airBrushTool, DESketchyTool.AirBrush);
            });
            
            fillTool.onClick.AddListener(() =>
            {
                SetTool(fillTool, DESketchyTool.Fill);
            });
            
            // Each shape button selects the Shape tool with its shape type; the trapezium button
            // maps to DESketchyShapeType.Trapezoid.
            squareShape.onClick.AddListener(() =>
            {
                SetShape(squareShape, DESketchyShapeType.Square);
            });
            
            triangleShape.onClick.AddListener(() =>
            {
                SetShape(triangleShape, DESketchyShapeType.Triangle);
            });
            
            trapeziumShape.onClick.AddListener(() =>
            {
                SetShape(trapeziumShape, DESketchyShapeType.Trapezoid);
            });
            
            starShape.onClick.AddListener(() =>
            {
                SetShape(starShape, DESketchyShapeType.Star);
            });
            
            // Only nine colors are wired here. The other seven color buttons get listeners in
            // Start, and only when all colors are available.
            redButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(redButton, redButton.GetButtonColor()); 
            });

            orangeButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(orangeButton, orangeButton.GetButtonColor()); 
            });

            yellowButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(yellowButton, yellowButton.GetButtonColor());   
            });
            
            blueButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(blueButton, blueButton.GetButtonColor());
            });
            
            darkPurpleButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(darkPurpleButton, darkPurpleButton.GetButtonColor());
            });
            
            lightGreenButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(lightGreenButton, lightGreenButton.GetButtonColor());
            });
            
            whiteButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(whiteButton, whiteButton.GetButtonColor());
            });
            
            blackButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(blackButton, blackButton.GetButtonColor());
            });

            magentaButton.GetButton().onClick.AddListener(() =>
            {
                SetStrokeColor(magentaButton, magentaButton.GetButtonColor());
            });
        }

        private void Start()
        {
            // All colors count as available by default. They are restricted only in a build that
            // is neither demo nor showcase, when the current user is one specific DEUser value,
            // and when the persisted flag says the colors are not all present.
            var allColors = true;
            if (!BuildType.IsDemo && !BuildType.IsShowcase && SaveDataManager.Instance.GetCurrentUser() == DEUser.Maximus)
                allColors = NextRoomsPersistenceRepository.Instance.GetSketchyHasAllColors();

            // On this path the seven extra colors are deactivated and covered by their splash
            // sprites. No click listener is added for them, so they cannot change the stroke
            // color.
            if (!allColors)
            {
                lightBlueButton.SetColorButtonActive(false);
                oliveGreenButton.SetColorButtonActive(false);
                salmonButton.SetColorButtonActive(false);
                grayButton.SetColorButtonActive(false);
                lightPurpleButton.SetColorButtonActive(false);
                darkGreenButton.SetColorButtonActive(false);
                brownButton.SetColorButtonActive(false);

                // Each button receives its own matching splash sprite before the sprite is shown.
                lightBlueButton.SetSplashImage(lightBlueSplashImage);
                oliveGreenButton.SetSplashImage(oliveGreenSplashImage);
                salmonButton.SetSplashImage(salmonSplashImage);
                grayButton.SetSplashImage(graySplashImage);
                lightPurpleButton.SetSplashImage(lightPurpleSplashImage);
                darkGreenButton.SetSplashImage(darkGreenSplashImage);
                brownButton.SetSplashImage(brownSplashImage);

                lightBlueButton.ShowSplashImage();
                oliveGreenButton.ShowSplashImage();
                salmonButton.ShowSplashImage();
                grayButton.ShowSplashImage();
                lightPurpleButton.ShowSplashImage();
                darkGreenButton.ShowSplashImage();
                brownButton.ShowSplashImage();
            }
            else
            {
                // Listeners for the seven extra colors are added only on this path, and only once,
                // from Start.
                lightBlueButton.GetButton().onClick.AddListener(() => {
                    SetStrokeColor(lightBlueButton, lightBlueButton.GetButtonColor());
                });

                oliveGreenButton.GetButton().onClick.AddListener(() => {
                    SetStrokeColor(oliveGreenButton, oliveGreenButton.GetButtonColor());
                });

                salmonButton.GetButton().onClick.AddListener(() => {
                    SetStrokeColor(salmonButton, salmonButton.GetButtonColor());
                });

                grayButton.GetButton().onClick.AddListener(() => {
                    SetStrokeColor(grayButton, grayButton.GetButtonColor());
                });

                lightPurpleButton.GetButton().onClick.AddListener(() => {
                    SetStrokeColor(lightPurpleButton, lightPurpleButton.GetButtonColor());
                });

                darkGreenButton.GetButton().onClick.AddListener(() => {
                    SetStrokeColor(darkGreenButton, darkGreenButton.GetButtonColor());
                });

                brownButton.GetButton().onClick.AddListener(() => {
                    SetStrokeColor(brownButton, brownButton.GetButtonColor());
                });
                
                // Any splash covering is removed, so the seven extra buttons appear as normal
                // colors.
                lightBlueButton.HideSplashImage();
                oliveGreenButton.HideSplashImage();
                salmonButton.HideSplashImage();
                grayButton.HideSplashImage();
                lightPurpleButton.HideSplashImage();
                darkGreenButton.HideSplashImage();
                brownButton.HideSplashImage();
            }
        }


        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        /// <summary>
        /// Highlights the pressed color and records it. Example: with the Eraser active, choosing
        /// red leaves strokeColor as Color.clear but stores red in lastSelectedColor, so a later
        /// SetTool to Pen draws in red.
        /// </summary>
        private void SetStrokeColor(SketchyColorButtonController pressedButton, Color color)
        {
            // All sixteen color buttons are deselected first, so only the pressed one stays
            // selected.
            DeselectColorButtons();
            
            // Select the color of the button like it was pressed
            SelectColorButton(pressedButton);
            if (currentSelectedTool != DESketchyTool.Eraser)
            {
                // The eraser must keep drawing with Color.clear, so a new color reaches the canvas
                // only while another tool is active.
                sketchyCanvasController.strokeColor = color;
            }
            // With the Shape tool active, the canvas's updateCursorColor flag is also set; other
            // tools leave the flag untouched.
            if(currentSelectedTool == DESketchyTool.Shape)
            {
                sketchyCanvasController.updateCursorColor = true;
            }
            lastSelectedColor = color;
        }

        /// <summary>
        /// Resets all three width buttons to the unselected look, paints the pressed one
        /// PrimaryActive and remembers its Image, so a theme change re-highlights it.
        /// </summary>
        private void SetStrokeWidth(Button pressedButton, int strokeWidth)
        {
            DeselectStrokeButtons();
            
            // Select the stroke button like it was pressed
            pressedButton.gameObject.GetComponent<Image>().color = currentTheme.PrimaryActive;
            currentSelectedStokeImage = pressedButton.gameObject.GetComponent<Image>();
            sketchyCanvasController.strokeWidth = strokeWidth;
        }
        
        /// <summary>
        /// Clears both the tool and the shape highlights, because the two rows share one selection:
        /// a shape button counts as the Shape tool.
        /// </summary>
        private void SetTool(Button selectedTool, DESketchyTool sketchyTool)
        {
            DeselectToolButtons();
            DeselectShapeButtons();
            
            // The shape type survives only when the Shape tool is chosen; any other tool sets it
            // back to None.
            if (sketchyTool != DESketchyTool.Shape)
            {
                currentSelectedShape = DESketchyShapeType.None;
            }
            
            // Select the tool button like it was pressed
            selectedTool.gameObject.GetComponent<Image>().color = currentTheme.PrimaryActive;
            // For the Shape tool this stores the shape button's Image, so ApplyTheme re-highlights
            // that shape rather than a tool button.
            currentSelectedToolImage = selectedTool.gameObject.GetComponent<Image>();
            currentSelectedTool = sketchyTool;

            // The eraser paints with Color.clear, and every other listed tool takes
            // lastSelectedColor. A tool value outside these five throws
            // ArgumentOutOfRangeException.
            sketchyCanvasController.strokeColor = currentSelectedTool switch
            {
                DESketchyTool.Pen      => lastSelectedColor,
                DESketchyTool.Eraser   => Color.clear,
                DESketchyTool.AirBrush => lastSelectedColor,
                DESketchyTool.Fill     => lastSelectedColor,
                DESketchyTool.Shape    => lastSelectedColor,
                _                      => throw new ArgumentOutOfRangeException()
            };
        }
        
        /// <summary>
        /// Sets currentSelectedShape, then delegates to SetTool with the Shape tool. SetTool
        /// deselects again and repaints the same button, so only this shape ends up highlighted.
        /// Because the tool is Shape, the shape type is kept rather than reset to None.
        /// </summary>
        public void SetShape(Button selectedShape, DESketchyShapeType shapeType) 
        {
            DeselectShapeButtons();
            DeselectToolButtons();
            
            selectedShape.gameObject.GetComponent<Image>().color = currentTheme.PrimaryActive;
            currentSelectedShape = shapeType;
            SetTool(selectedShape, DESketchyTool.Shape);
        }

        /// <summary>
        /// Clearing the sprite and painting DefaultBg is the unselected look, shared by the shape,
        /// stroke and tool rows.
        /// </summary>
        private void DeselectShapeButtons()
        {
            Image squareShapeImage = squareShape.gameObject.GetComponent<Image>();
            squareShapeImage.sprite = null;
            squareShapeImage.color = currentTheme.DefaultBg;
            
            Image triangleShapeImage = triangleShape.gameObject.GetComponent<Image>();
            triangleShapeImage.sprite = null;
            triangleShapeImage.color = currentTheme.DefaultBg;
            
            Image trapeziumShapeImage = trapeziumShape.gameObject.GetComponent<Image>();
            trapeziumShapeImage.sprite = null;
            trapeziumShapeImage.color = currentTheme.DefaultBg;
            
            Image starShapeImage = starShape.gameObject.GetComponent<Image>();
            starShapeImage.sprite = null;
            starShapeImage.color = currentTheme.DefaultBg;
        }

        public DESketchyTool GetCurrentSelectedTool()
        {
            return currentSelectedTool;
        }
        
        /// <summary>
        /// Returns None unless the most recent tool selection came through SetShape.
        /// </summary>
        public DESketchyShapeType GetCurrentSelectedShape()
        {
            return currentSelectedShape;
        }

        /// <summary>
        /// Resets all three width buttons; SetStrokeWidth calls this before highlighting the
        /// pressed one.
        /// </summary>
        private void DeselectStrokeButtons()
        {
            Image smallStrokeButton = smallStrokeTool.gameObject.GetComponent<Image>();
            smallStrokeButton.sprite = null;
            smallStrokeButton.color = currentTheme.DefaultBg;
            
            Image mediumStrokeButton = mediumStrokeTool.gameObject.GetComponent<Image>();
            mediumStrokeButton.sprite = null;
            mediumStrokeButton.color = currentTheme.DefaultBg;
            
            Image largeStrokeButton = largeStrokeTool.gameObject.GetComponent<Image>();
            largeStrokeButton.sprite = null;
            largeStrokeButton.color = currentTheme.DefaultBg;
        }
        
        /// <summary>
        /// Resets the four tool buttons only; shape buttons are reset separately by
        /// DeselectShapeButtons.
        /// </summary>
        private void DeselectToolButtons()
        {
            Image penToolButton = penTool.gameObject.GetComponent<Image>();
            penToolButton.sprite = null;
            penToolButton.color = currentTheme.DefaultBg;
            
            Image eraserButton = eraserTool.gameObject.GetComponent<Image>();
            eraserButton.sprite = null;
            eraserButton.color = currentTheme.DefaultBg;
            
            Image airBrushButton = airBrushTool.gameObject.GetComponent<Image>();
            airBrushButton.sprite = null;
            airBrushButton.color = currentTheme.DefaultBg;
            
            Image fillButton = fillTool.gameObject.GetComponent<Image>();
            fillButton.sprite = null;
            fillButton.color = currentTheme.DefaultBg;
        }

        /// <summary>
        /// Deselects all sixteen color buttons, including any that Start or SetSketchyMode
        /// deactivated.
        /// </summary>
        private void DeselectColorButtons()
        {
            DeselectColorButton(redButton);
            DeselectColorButton(orangeButton);
            DeselectColorButton(yellowButton);
            DeselectColorButton(darkGreenButton);
            DeselectColorButton(lightBlueButton);
            DeselectColorButton(blueButton);
            DeselectColorButton(magentaButton);
            DeselectColorButton(oliveGreenButton);
            DeselectColorButton(darkPurpleButton);
            DeselectColorButton(lightPurpleButton);
            DeselectColorButton(salmonButton);
            DeselectColorButton(brownButton);
            DeselectColorButton(lightGreenButton);
            DeselectColorButton(grayButton);
            DeselectColorButton(whiteButton);
            DeselectColorButton(blackButton);
        }
        
        private void SelectColorButton(SketchyColorButtonController selectedButton)
        {
            selectedButton.SelectColor();
        }
        
        private void DeselectColorButton(SketchyColorButtonController button)
        {
            button.DeselectColor();
        }

        #region IThemeable

        /// <summary>
        /// Stores the theme for later selection calls. It paints the panels DefaultBg and the lower
        /// borders Tertiary, and resets every tool, shape and stroke button to DefaultBg. It then
        /// re-highlights the remembered selections in PrimaryActive.
        /// </summary>
        public void ApplyTheme(DETheme deTheme)
        {
            currentTheme = deTheme;
            sideBarBackgroundImage.color = deTheme.DefaultBg;
            paletteBackgroundImage.color = deTheme.DefaultBg;
            toolboxBackgroundImage.color = deTheme.DefaultBg;
            shapeBackgroundImage.color = deTheme.DefaultBg;
            colorsBackgroundImage.color = deTheme.DefaultBg;
            colorsLowerBorderImage.color = deTheme.Tertiary;
            shapeLowerBorderImage.color = deTheme.Tertiary;
            paletteLowerBorderImage.color = deTheme.Tertiary;
            toolboxLowerBorderImage.color = deTheme.Tertiary;
            penTool.image.color = deTheme.DefaultBg;
            eraserTool.image.color = deTheme.DefaultBg;
            airBrushTool.image.color = deTheme.DefaultBg;
            fillTool.image.color = deTheme.DefaultBg;
            squareShape.image.color = deTheme.DefaultBg;
            starShape.image.color = deTheme.DefaultBg;
            trapeziumShape.image.color = deTheme.DefaultBg;
            triangleShape.image.color = deTheme.DefaultBg;
            smallStrokeTool.image.color = deTheme.DefaultBg;
            mediumStrokeTool.image.color = deTheme.DefaultBg;
            largeStrokeTool.image.color = deTheme.DefaultBg;

            // The resets above overwrite any highlight, so the highlight is reapplied after them.
            // The null checks cover the case where nothing has been selected yet.
            if (currentSelectedToolImage != null)
            {
                currentSelectedToolImage.color = deTheme.PrimaryActive;
            }

            if (currentSelectedStokeImage != null)
            {
                currentSelectedStokeImage.color = deTheme.PrimaryActive;
            }

            if (currentSelectedColorImage != null)
            {
                currentSelectedColorImage.color = deTheme.PrimaryActive;
            }
        }

        /// <summary>
        /// Theme events are routed through ApplyTheme, so event-driven and direct theme changes
        /// take the same path.
        /// </summary>
        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        #endregion

        /// <summary>
        /// Applies a mode's starting selection and, for the puzzle modes, restricts which buttons
        /// can be used. Creative, Tangram and DirtyWindow all select the pen, black and the small
        /// width of 2. Any other undeclared mode value throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetSketchyMode(DESketchyMode sketchyDataSketchyMode)
        {
            switch (sketchyDataSketchyMode)
            {
                case DESketchyMode.Creative:
                    // SetTool runs before SetStrokeColor, so the tool is no longer Eraser when the
                    // color is set and black reaches strokeColor. If the order were reversed while
                    // the eraser was active, strokeColor would stay Color.clear until SetTool
                    // replaced it with the old lastSelectedColor.
                    SetTool(penTool, DESketchyTool.Pen);
                    SetStrokeColor(blackButton, blackButton.GetButtonColor());
                    SetStrokeWidth(smallStrokeTool, 2);
                    break;
                case DESketchyMode.Tangram:
                    SetTool(penTool, DESketchyTool.Pen);
                    SetStrokeColor(blackButton, blackButton.GetButtonColor());
                    SetStrokeWidth(smallStrokeTool, 2);
                    break;
                case DESketchyMode.DirtyWindow:
                    SetTool(penTool, DESketchyTool.Pen);
                    SetStrokeColor(blackButton, blackButton.GetButtonColor());
                    SetStrokeWidth(smallStrokeTool, 2);
                    break;
                case DESketchyMode.BrokenCircuits:
                    // Only the pen, the large width and the colors stay usable. Width 8 and black
                    // are selected, and SetTool is not called, so the current tool is left as it
                    // was.
                    eraserTool.interactable = false;
                    airBrushTool.interactable = false;
                    fillTool.interactable = false;
                    triangleShape.interactable = false;
                    trapeziumShape.interactable = false;
                    starShape.interactable = false;
                    squareShape.interactable = false;
                    smallStrokeTool.interactable = false;
                    mediumStrokeTool.interactable = false;
                    SetStrokeWidth(largeStrokeTool, 8);
                    SetStrokeColor(blackButton, blackButton.GetButtonColor());
                    break;
                case DESketchyMode.Nonogram:
                    // Only the fill tool and the white and black colors remain usable; every other
                    // color is deactivated explicitly, including the seven that Start may already
                    // have locked.
                    penTool.interactable = false;
                    eraserTool.interactable = false;
                    airBrushTool.interactable = false;
                    fillTool.interactable = true;
                    triangleShape.interactable = false;
                    trapeziumShape.interactable = false;
                    starShape.interactable = false;
                    squareShape.interactable = false;
                    
                    redButton.SetColorButtonActive(false);
                    orangeButton.SetColorButtonActive(false);
                    yellowButton.SetColorButtonActive(false);
                    blueButton.SetColorButtonActive(false);
                    darkPurpleButton.SetColorButtonActive(false);
                    lightGreenButton.SetColorButtonActive(false);
                    magentaButton.SetColorButtonActive(false);
                    
                    lightBlueButton.SetColorButtonActive(false);
                    oliveGreenButton.SetColorButtonActive(false);
                    salmonButton.SetColorButtonActive(false);
                    grayButton.SetColorButtonActive(false);
                    lightPurpleButton.SetColorButtonActive(false);
                    darkGreenButton.SetColorButtonActive(false);
                    brownButton.SetColorButtonActive(false);
                    
                    whiteButton.SetColorButtonActive(true);
                    blackButton.SetColorButtonActive(true);
                    
                    // Fill is set before the color, for the same reason as in the Creative branch,
                    // so black reaches strokeColor.
                    SetTool(fillTool, DESketchyTool.Fill);
                    SetStrokeColor(blackButton, blackButton.GetButtonColor());
                    break;
                case DESketchyMode.Mannequin:
                    // The fill tool alone is usable, with six colors active: red, orange, blue,
                    // dark green, dark purple and white.
                    penTool.interactable = false;
                    eraserTool.interactable = false;
                    airBrushTool.interactable = false;
                    fillTool.interactable = true;
                    triangleShape.interactable = false;
                    trapeziumShape.interactable = false;
                    starShape.interactable = false;
                    squareShape.interactable = false;
                    
                    redButton.SetColorButtonActive(true);
                    orangeButton.SetColorButtonActive(true);
                    blueButton.SetColorButtonActive(true);
                    darkGreenButton.SetColorButtonActive(true);
                    darkPurpleButton.SetColorButtonActive(true);
                    whiteButton.SetColorButtonActive(true);
                    
                    // Black is among the deactivated colors here, so red, rather than black, is
                    // selected as the starting color below.
                    yellowButton.SetColorButtonActive(false);
                    lightGreenButton.SetColorButtonActive(false);
                    magentaButton.SetColorButtonActive(false);
                    lightBlueButton.SetColorButtonActive(false);
                    oliveGreenButton.SetColorButtonActive(false);
                    salmonButton.SetColorButtonActive(false);
                    grayButton.SetColorButtonActive(false);
                    lightPurpleButton.SetColorButtonActive(false);
                    brownButton.SetColorButtonActive(false);
                    blackButton.SetColorButtonActive(false);
                    
                    SetTool(fillTool, DESketchyTool.Fill);
                    // SetTool has already switched to Fill, so red is written to strokeColor as
                    // well as to lastSelectedColor.
                    SetStrokeColor(redButton, redButton.GetButtonColor());
                    break;
                default:
                    throw new ArgumentOutOfRangeException("sketchyDataSketchyMode",
                        sketchyDataSketchyMode,
                        null);
            }
        }
    }
}
