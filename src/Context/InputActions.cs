/*
 * Builds the game's input actions from a JSON description in the constructor. Every action map and
 * action is then looked up once by name and kept in a readonly field, so callers never look them
 * up by string. Each map gets a small struct view, returned by a property, that holds only the
 * owning instance and forwards its actions, enabled state, Enable and Disable to those fields.
 * Enabling or disabling the instance switches every map at once, while a view switches only its
 * own map.
 */
using UnityEngine.InputSystem;

namespace Game.Context
{
    /// <summary>
    /// The game's input actions, built from an embedded asset in the shape Unity's generator gives.
    /// Binding ids are fixed, so overrides saved with SaveBindingOverridesAsJson find their
    /// bindings again on the next run.
    /// </summary>
    public class InputActions
    {
        /// <summary>
        /// Get-only and set once in the constructor. Every map and action field refers into this
        /// one asset, so binding overrides or enable state applied to it are exactly what the
        /// struct views see.
        /// </summary>
        public InputActionAsset asset { get; }

        /// <summary>
        /// Parsing has to come first, because each lookup below searches the asset that FromJson
        /// just returned. All fields are readonly, so this constructor is the only place that can
        /// set them.
        /// </summary>
        public InputActions()
        {
            // FromJson builds a new asset on every call, so separate InputActions instances keep
            // separate enable state and overrides. The description has no control schemes and
            // every binding has empty groups, so no binding is filtered by device scheme.
            // Processors are empty throughout, and interactions appear only on the mouse button
            // and primary touch press bindings.
            asset = InputActionAsset.FromJson(@"{
    ""name"": ""InputActions"",
    ""maps"": [
        {
            ""name"": ""GameControls"",
            ""id"": ""566bf9d7-c55a-45f8-91a6-e55e9b9b1325"",
            ""actions"": [
                {
                    ""name"": ""PrimaryAction"",
                    ""type"": ""Button"",
                    ""id"": ""5d96cf7f-265b-4da9-8f0c-26ef4243ed52"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""SecondaryAction"",
                    ""type"": ""Button"",
                    ""id"": ""9823beb1-e6ba-4ad7-8de4-5321ad915a36"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""MiddleAction"",
                    ""type"": ""Button"",
                    ""id"": ""aed09b82-4ca8-4fc2-bfb6-37dd5bae2d26"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""CurrentInteractionPosition"",
                    ""type"": ""PassThrough"",
                    ""id"": ""00d9f4ad-53a2-42b6-b3f5-f28807f0cbd4"",
                    ""expectedControlType"": ""Vector2"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": true
                },
                {
                    ""name"": ""SecondaryInteractionPosition"",
                    ""type"": ""PassThrough"",
                    ""id"": ""d1784030-35c9-48c4-a68d-c8f46a423cf9"",
                    ""expectedControlType"": ""Vector2"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": true
                },
                {
                    ""name"": ""SecondaryTouchContact"",
                    ""type"": ""Button"",
                    ""id"": ""699f071a-5fd8-4665-a9df-dec6baecde5b"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""Cycle"",
                    ""type"": ""Value"",
                    ""id"": ""0e46c215-b5fa-4b0c-9b18-bd763f20134c"",
                    ""expectedControlType"": ""Axis"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": true
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""id"": ""5e6a0a2e-dd70-434d-81d7-7cffb7decc0c"",
                    ""path"": ""<Mouse>/leftButton"",
                    ""interactions"": ""CustomHolding"",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""PrimaryAction"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""b37523a5-3b4a-4ee2-8463-513755ac0ecd"",
                    ""path"": ""<Touchscreen>/primaryTouch/press"",
                    ""interactions"": ""CustomHolding"",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""PrimaryAction"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""683447c1-0cc8-4f11-9d4e-abbd1fcfb980"",
                    ""path"": ""<Mouse>/rightButton"",
                    ""interactions"": ""CustomHolding"",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""SecondaryAction"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""1ff13534-2e82-4ce1-958d-003d9a0b2361"",
                    ""path"": ""<Mouse>/middleButton"",
                    ""interactions"": ""CustomHolding"",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""MiddleAction"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""d330a549-4d14-4f1a-8cc3-46363c234038"",
                    ""path"": ""<Pointer>/position"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CurrentInteractionPosition"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""af5d8bb0-9f2e-4ea4-b658-90e0f94855d0"",
                    ""path"": ""<Touchscreen>/touch1/position"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""SecondaryInteractionPosition"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""fdfb462f-d6fa-48db-b82d-5644ef7d9967"",
                    ""path"": ""<Touchscreen>/touch1/press"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""SecondaryTouchContact"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""422acab5-9248-4974-bf41-6c30f1f0742a"",
                    ""path"": ""<Mouse>/scroll/y"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""Cycle"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""CameraControls"",
            ""id"": ""3a7cfb36-6088-455f-8763-54b65ed08d6b"",
            ""actions"": [
                {
                    ""name"": ""CameraZoom"",
                    ""type"": ""Value"",
                    ""id"": ""26ad41ef-88c2-49d9-b7c9-90fad57dcafd"",
                    ""expectedControlType"": ""Axis"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": true
                },
                {
                    ""name"": ""CameraZoomUp"",
                    ""type"": ""Button"",
                    ""id"": ""da0aea0e-aa72-470b-9d63-d2a5d1764460"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""CameraZoomDown"",
                    ""type"": ""Button"",
                    ""id"": ""aa5bf365-1867-4db7-9c80-f9be67fd4c1e"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""CameraMove"",
                    ""type"": ""Value"",
                    ""id"": ""2e012631-9a72-480d-908a-3e291dd257d5"",
                    ""expectedControlType"": ""Vector2"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": true
                },
                {
                    ""name"": ""DoubleTap"",
                    ""type"": ""Button"",
                    ""id"": ""40ba6f09-be38-4cbb-9339-45bae4114d10"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""id"": ""0e0bc896-afbe-49a6-adbb-8cb8ef65ed78"",
                    ""path"": ""<Mouse>/scroll/y"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraZoom"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""d1773781-5438-45b5-87bd-a21c604af42a"",
                    ""path"": ""<Keyboard>/equals"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraZoomUp"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""84d0c3f0-b2e7-4ae0-aee4-5145f585675f"",
                    ""path"": ""<Keyboard>/numpadPlus"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraZoomUp"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""70faf36f-b78e-4a4f-aa39-4aba6a42ed19"",
                    ""path"": ""<Keyboard>/minus"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraZoomDown"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""0f4bf777-e103-4fe1-8a1a-b21554c6c4b3"",
                    ""path"": ""<Keyboard>/numpadMinus"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraZoomDown"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""WASD"",
                    ""id"": ""cc31d7b9-0ff1-41f0-bed5-ce26af1ac6da"",
                    ""path"": ""2DVector"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""up"",
                    ""id"": ""4a66b263-ab84-44cc-b768-f221a91b4e9d"",
                    ""path"": ""<Keyboard>/w"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""down"",
                    ""id"": ""535f2002-b9f7-489e-8689-c846b6b81ec6"",
                    ""path"": ""<Keyboard>/s"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""left"",
                    ""id"": ""857ce06b-f9a2-4be1-b55c-ca5db3c7b88e"",
                    ""path"": ""<Keyboard>/a"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""right"",
                    ""id"": ""d6442260-559d-4e79-82c8-9680e98c5884"",
                    ""path"": ""<Keyboard>/d"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""Arrows"",
                    ""id"": ""3cc89b41-f339-4684-8473-b8248ac03649"",
                    ""path"": ""2DVector"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""up"",
                    ""id"": ""5f4e4581-5c00-43d2-968c-20053f91ed95"",
                    ""path"": ""<Keyboard>/upArrow"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""down"",
                    ""id"": ""d2e06b36-b9ea-43d4-86f4-f14cc599fac7"",
                    ""path"": ""<Keyboard>/downArrow"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""left"",
                    ""id"": ""8d1eac03-0bab-4534-b2a5-7e606d09cf94"",
                    ""path"": ""<Keyboard>/leftArrow"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""right"",
                    ""id"": ""ed20eb98-ea70-4f2d-a560-9be3c444a62e"",
                    ""path"": ""<Keyboard>/rightArrow"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""CameraMove"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": """",
                    ""id"": ""c8fd442e-c563-49d2-931f-0231deef4351"",
                    ""path"": ""<Touchscreen>/primaryTouch/press"",
                    ""interactions"": ""MultiTap"",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""DoubleTap"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""TimeControls"",
            ""id"": ""bbb458d3-9fd5-43eb-8286-ecec43432c6b"",
            ""actions"": [
                {
                    ""name"": ""TimeZeroToggle"",
                    ""type"": ""Button"",
                    ""id"": ""f6bd8eca-9f37-4cd6-83e9-4334742de49b"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""TimeNormal"",
                    ""type"": ""Button"",
                    ""id"": ""59227301-507a-4f34-b2e2-5394dbda118b"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""Time5"",
                    ""type"": ""Button"",
                    ""id"": ""2875a2d0-38cc-4e1e-898e-0b0d13f8bb73"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""Time15"",
                    ""type"": ""Button"",
                    ""id"": ""2f2a4442-2f86-4cec-a965-c425b110d30a"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""Time25"",
                    ""type"": ""Button"",
                    ""id"": ""e655f6aa-8e18-460e-92e8-3592e220532f"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""id"": ""3d0d125a-162d-45c6-a293-d03e9e6024cd"",
                    ""path"": ""<Keyboard>/space"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""TimeZeroToggle"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""0c67a2cb-603c-4616-b7a2-2873705bdd12"",
                    ""path"": ""<Keyboard>/digit1"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""TimeNormal"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""9d411e83-fb7e-4a2f-a616-0abb7e3b9a59"",
                    ""path"": ""<Keyboard>/digit2"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""Time5"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""bdef9f4b-0ecb-476f-9f61-d62f48f8f164"",
                    ""path"": ""<Keyboard>/digit3"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""Time15"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""b49fe4dd-0d26-41ef-b411-6bb4f69ceaf6"",
                    ""path"": ""<Keyboard>/digit4"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""Time25"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""BuildControls"",
            ""id"": ""cde055b6-c1e6-4246-8ca2-43377202aed9"",
            ""actions"": [
                {
                    ""name"": ""IncreaseSize"",
                    ""type"": ""Button"",
                    ""id"": ""b1b0b480-ac7a-4c5d-95ed-4a06caf735c5"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""DecreaseSize"",
                    ""type"": ""Button"",
                    ""id"": ""f1ab87be-190a-4be8-aa2a-4face3cfe64c"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""AlignToGridModifier"",
                    ""type"": ""Button"",
                    ""id"": ""37848b77-2ac9-44c3-b173-f9f7b59ecf10"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""id"": ""5f17603f-600f-475e-9240-0dfacf737131"",
                    ""path"": ""<Keyboard>/rightBracket"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""IncreaseSize"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""5c6cf0c2-00ae-423f-89a7-a58cb216749a"",
                    ""path"": ""<Keyboard>/leftBracket"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""DecreaseSize"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""e345c182-ead5-402a-a5c8-e40952a69ac0"",
                    ""path"": ""<Keyboard>/ctrl"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""AlignToGridModifier"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""Modifiers"",
            ""id"": ""bea75def-e8cb-419d-855c-d6e0683d063f"",
            ""actions"": [
                {
                    ""name"": ""PrecisionToolModifier"",
                    ""type"": ""Button"",
                    ""id"": ""58c0d341-131d-4da7-9ad5-1d4e98dc6d62"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""PerpetualRouteModifier"",
                    ""type"": ""Button"",
                    ""id"": ""9f3c5548-1454-429e-8697-8debe82ce7ff"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""ActionModifier"",
                    ""type"": ""Button"",
                    ""id"": ""b849a411-a377-4f5a-8a35-6a49798bf36c"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""id"": ""cad8f6bd-6cee-4b95-917f-1efe987474ab"",
                    ""path"": ""<Keyboard>/alt"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""PrecisionToolModifier"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""92a74c31-69e0-4599-8a8e-9f78fecdeeb7"",
                    ""path"": ""<Keyboard>/shift"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""PerpetualRouteModifier"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""3ecce515-c900-4bc0-8c7d-ae9d4c7497b8"",
                    ""path"": ""<Keyboard>/ctrl"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""ActionModifier"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""UiControls"",
            ""id"": ""2996b98c-8ae4-47f6-b44a-c6556a435a0e"",
            ""actions"": [
                {
                    ""name"": ""ClosePanel"",
                    ""type"": ""Button"",
                    ""id"": ""e19cfa08-16c6-4a7f-ac07-3ffed92a2829"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""ResetUIScale"",
                    ""type"": ""Button"",
                    ""id"": ""6f7fa45f-ba52-4ff4-ac57-47ba38c91278"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""OpenSteamPage"",
                    ""type"": ""Button"",
                    ""id"": ""1b227b51-01f7-42bc-bf10-8ac506adf2a1"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""SwitchLanguage"",
                    ""type"": ""Button"",
                    ""id"": ""c961c211-5d0a-4a43-ba69-b704d6ebf52a"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""HideUi"",
                    ""type"": ""Button"",
                    ""id"": ""0fbc218a-9faa-4001-85a7-a94b86cf6aba"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""HideBottomUi"",
                    ""type"": ""Button"",
                    ""id"": ""1b86236b-db15-4e2b-8c43-766ac88007a0"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                },
                {
                    ""name"": ""ShowDebugPanel"",
                    ""type"": ""Button"",
                    ""id"": ""477bbd87-851b-4906-ad64-63180803b5b6"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """",
                    ""initialStateCheck"": false
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""id"": ""83ab0c1e-4dbf-439f-9e83-bc134dccef77"",
                    ""path"": ""<Keyboard>/escape"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""ClosePanel"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""One Modifier"",
                    ""id"": ""31643087-af6f-4ad0-9f20-c770621477ba"",
                    ""path"": ""OneModifier"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""ResetUIScale"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""modifier"",
                    ""id"": ""caf9a1f4-6c73-4235-bfaf-06a5c67977f5"",
                    ""path"": ""<Keyboard>/ctrl"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""ResetUIScale"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""binding"",
                    ""id"": ""be6f3d77-765b-4f48-933c-c8deaa68268c"",
                    ""path"": ""<Keyboard>/digit0"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""ResetUIScale"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""One Modifier"",
                    ""id"": ""998b61a2-50e2-4001-a24f-4790924cfa31"",
                    ""path"": ""OneModifier"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""SwitchLanguage"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""modifier"",
                    ""id"": ""3cc17d11-b7fd-4194-ae8b-fa0c5810acfc"",
                    ""path"": ""<Keyboard>/ctrl"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""SwitchLanguage"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""binding"",
                    ""id"": ""6d33cb78-f009-428b-b43c-8bf486e6994b"",
                    ""path"": ""<Keyboard>/l"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""SwitchLanguage"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": """",
                    ""id"": ""9dd397a8-d0b8-44f1-b81b-df65cf94926d"",
                    ""path"": ""<Keyboard>/f1"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""HideUi"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""070b9848-9c8b-4a5a-af5d-db2d70701936"",
                    ""path"": ""<Keyboard>/f2"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""HideBottomUi"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""a7ac1276-6b74-4647-939c-ea090dd7b1fe"",
                    ""path"": ""<Keyboard>/backquote"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""ShowDebugPanel"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""UIEvents"",
            ""id"": ""0045a9a2-c960-4b20-b3a0-7f4e48c8b756"",
            ""actions"": [],
            ""bindings"": []
        }
    ],
    ""controlSchemes"": []
}");
            // With throwIfNotFound set to true, FindActionMap throws an ArgumentException instead
            // of returning null, so a map renamed in the JSON but not here stops construction at
            // once.
            m_GameControls = asset.FindActionMap("GameControls", true);
            // A Button with two bindings, the left mouse button and the primary touch press. Both
            // go through the interaction registered under the name CustomHolding, which the input
            // system must know before it can resolve these bindings.
            m_GameControls_PrimaryAction = m_GameControls.FindAction("PrimaryAction", true);
            // Only the right mouse button drives this action, through the same CustomHolding
            // interaction; unlike PrimaryAction, it has no touch binding.
            m_GameControls_SecondaryAction = m_GameControls.FindAction("SecondaryAction", true);
            // The middle mouse button, again through CustomHolding and with no touch binding.
            m_GameControls_MiddleAction = m_GameControls.FindAction("MiddleAction", true);
            // A PassThrough Vector2 from <Pointer>/position, which any pointer device supplies:
            // mouse, pen or touchscreen. PassThrough skips the conflict resolution of Value
            // actions and reports every change, and the initial state check reports the current
            // position as soon as the map is enabled.
            m_GameControls_CurrentInteractionPosition = m_GameControls.FindAction("CurrentInteractionPosition", true);
            // Also a PassThrough Vector2, but bound to touch1, the touchscreen's second touch, so
            // mouse input never moves it.
            m_GameControls_SecondaryInteractionPosition = m_GameControls.FindAction("SecondaryInteractionPosition", true);
            // A Button on the press of that same second touch, so its contact state matches the
            // position above.
            m_GameControls_SecondaryTouchContact = m_GameControls.FindAction("SecondaryTouchContact", true);
            // A Value axis on the mouse wheel's vertical scroll. CameraZoom in CameraControls
            // reads the same control, so one wheel turn reaches both actions while both maps are
            // enabled.
            m_GameControls_Cycle = m_GameControls.FindAction("Cycle", true);
            // The remaining maps repeat the same pattern; each lookup goes by name, so the order
            // of these lines only has to follow the asset's creation.
            m_CameraControls = asset.FindActionMap("CameraControls", true);
            // A Value axis on the vertical scroll, the same control that Cycle uses.
            m_CameraControls_CameraZoom = m_CameraControls.FindAction("CameraZoom", true);
            // Two bindings, the equals key and keypad plus, so either key presses it. Keyboard
            // paths name physical key positions, so equals means that position whatever the layout
            // prints on the key.
            m_CameraControls_CameraZoomUp = m_CameraControls.FindAction("CameraZoomUp", true);
            // The minus key and keypad minus, the counterparts of the two zoom-in keys.
            m_CameraControls_CameraZoomDown = m_CameraControls.FindAction("CameraZoomDown", true);
            // A Value Vector2 fed by two 2DVector composites, WASD and the arrow keys, each with
            // up, down, left and right parts. Pressing W and D together gives a diagonal that the
            // composite's default mode normalizes to about (0.71, 0.71).
            m_CameraControls_CameraMove = m_CameraControls.FindAction("CameraMove", true);
            // Bound to the primary touch press with the MultiTap interaction, whose default tap
            // count is two. PrimaryAction listens to the same press, so each of those taps reaches
            // PrimaryAction as well.
            m_CameraControls_DoubleTap = m_CameraControls.FindAction("DoubleTap", true);
            // Five Button actions, each with a single keyboard binding and no modifier.
            m_TimeControls = asset.FindActionMap("TimeControls", true);
            // The space bar.
            m_TimeControls_TimeZeroToggle = m_TimeControls.FindAction("TimeZeroToggle", true);
            // Top-row digit 1. The next three actions use digits 2, 3 and 4; keypad digits have
            // paths of their own and do not trigger these.
            m_TimeControls_TimeNormal = m_TimeControls.FindAction("TimeNormal", true);
            m_TimeControls_Time5 = m_TimeControls.FindAction("Time5", true);
            m_TimeControls_Time15 = m_TimeControls.FindAction("Time15", true);
            m_TimeControls_Time25 = m_TimeControls.FindAction("Time25", true);
            // Three Buttons: two bracket keys and a Control modifier.
            m_BuildControls = asset.FindActionMap("BuildControls", true);
            // The right bracket key; DecreaseSize uses the left bracket key.
            m_BuildControls_IncreaseSize = m_BuildControls.FindAction("IncreaseSize", true);
            m_BuildControls_DecreaseSize = m_BuildControls.FindAction("DecreaseSize", true);
            // <Keyboard>/ctrl matches either Control key. Control is also bound to ActionModifier
            // in Modifiers and is the modifier part of ResetUIScale and SwitchLanguage. While
            // those maps are enabled, holding Control presses both modifier actions, and Ctrl+0 or
            // Ctrl+L presses them as well.
            m_BuildControls_AlignToGridModifier = m_BuildControls.FindAction("AlignToGridModifier", true);
            // Three Buttons, one per modifier key.
            m_Modifiers = asset.FindActionMap("Modifiers", true);
            // Alt, matching either Alt key.
            m_Modifiers_PrecisionToolModifier = m_Modifiers.FindAction("PrecisionToolModifier", true);
            // Shift, matching either Shift key.
            m_Modifiers_PerpetualRouteModifier = m_Modifiers.FindAction("PerpetualRouteModifier", true);
            // Control again, the same key as AlignToGridModifier.
            m_Modifiers_ActionModifier = m_Modifiers.FindAction("ActionModifier", true);
            m_UiControls = asset.FindActionMap("UiControls", true);
            // The Escape key.
            m_UiControls_ClosePanel = m_UiControls.FindAction("ClosePanel", true);
            // A OneModifier composite with Control as the modifier and digit 0 as the binding. The
            // action fires on 0 only while Control is held, and a bare 0 leaves it untouched.
            m_UiControls_ResetUIScale = m_UiControls.FindAction("ResetUIScale", true);
            m_UiControls_OpenSteamPage = m_UiControls.FindAction("OpenSteamPage", true);
            // The same composite shape, with Control and the L key.
            m_UiControls_SwitchLanguage = m_UiControls.FindAction("SwitchLanguage", true);
            // F1; HideBottomUi uses F2, and ShowDebugPanel uses the backquote key.
            m_UiControls_HideUi = m_UiControls.FindAction("HideUi", true);
            m_UiControls_HideBottomUi = m_UiControls.FindAction("HideBottomUi", true);
            m_UiControls_ShowDebugPanel = m_UiControls.FindAction("ShowDebugPanel", true);
            // Found like the other maps, so the UIEvents view has a map to return.
            m_UIEvents = asset.FindActionMap("UIEvents", true);
        }

        /// <summary>
        /// Enables every map of the asset at once, including any map that a view disabled earlier;
        /// a view's own Enable touches only its map.
        /// </summary>
        public void Enable()
        {
            asset.Enable();
        }

        /// <summary>
        /// Disables every map, whatever its view did before; Enable, or a view's Enable, brings
        /// input back.
        /// </summary>
        public void Disable()
        {
            asset.Disable();
        }

        /// <summary>
        /// These readonly fields hold what the constructor found, so every view and property
        /// returns the same InputActionMap and InputAction objects for the instance's whole
        /// lifetime.
        /// </summary>
        private readonly InputActionMap m_GameControls;
        private readonly InputAction m_GameControls_PrimaryAction;
        private readonly InputAction m_GameControls_SecondaryAction;
        private readonly InputAction m_GameControls_MiddleAction;
        private readonly InputAction m_GameControls_CurrentInteractionPosition;
        private readonly InputAction m_GameControls_SecondaryInteractionPosition;
        private readonly InputAction m_GameControls_SecondaryTouchContact;
        private readonly InputAction m_GameControls_Cycle;

        /// <summary>
        /// A view over the GameControls map. It holds only the owning instance, so copying the
        /// struct is cheap, and every copy reaches the same map and actions.
        /// </summary>
        public struct GameControlsActions
        {
            /// <summary>
            /// Null in a default-constructed view, where every member then throws a
            /// NullReferenceException; the GameControls property always passes the instance.
            /// </summary>
            private InputActions m_Wrapper;

            public GameControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// Each property forwards to a field found in the constructor, so no lookup by name
            /// happens here.
            /// </summary>
            public InputAction PrimaryAction => m_Wrapper.m_GameControls_PrimaryAction;
            public InputAction SecondaryAction => m_Wrapper.m_GameControls_SecondaryAction;
            public InputAction MiddleAction => m_Wrapper.m_GameControls_MiddleAction;
            /// <summary>
            /// Vector2 actions are read with ReadValue&lt;Vector2&gt;(); reading one as float
            /// throws an InvalidOperationException.
            /// </summary>
            public InputAction CurrentInteractionPosition => m_Wrapper.m_GameControls_CurrentInteractionPosition;
            public InputAction SecondaryInteractionPosition => m_Wrapper.m_GameControls_SecondaryInteractionPosition;
            public InputAction SecondaryTouchContact => m_Wrapper.m_GameControls_SecondaryTouchContact;
            /// <summary>
            /// An Axis value, read with ReadValue&lt;float&gt;(); with both maps enabled, the wheel
            /// moves it and CameraZoom together.
            /// </summary>
            public InputAction Cycle => m_Wrapper.m_GameControls_Cycle;

            /// <summary>
            /// Reports the enabled state of this map only, as the InputActionMap keeps it.
            /// </summary>
            public bool enabled => Get().enabled;

            /// <summary>
            /// Returns the stored map itself, so changes made through it apply to the asset that
            /// the other views share.
            /// </summary>
            public InputActionMap Get()
            {
                return m_Wrapper.m_GameControls;
            }

            /// <summary>
            /// Enables this map only; the other maps keep whatever state they have.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            /// <summary>
            /// Disables this map only; the instance-wide Enable turns it back on together with the
            /// rest.
            /// </summary>
            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Lets the view be passed wherever an InputActionMap is expected, yielding the same
            /// map that Get returns.
            /// </summary>
            public static implicit operator InputActionMap(GameControlsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// Builds a new view on every read. As a struct, the view costs no heap allocation and
        /// always wraps this same instance.
        /// </summary>
        public GameControlsActions GameControls => new GameControlsActions(this);

        private readonly InputActionMap m_CameraControls;
        private readonly InputAction m_CameraControls_CameraZoom;
        private readonly InputAction m_CameraControls_CameraZoomUp;
        private readonly InputAction m_CameraControls_CameraZoomDown;
        private readonly InputAction m_CameraControls_CameraMove;
        private readonly InputAction m_CameraControls_DoubleTap;

        /// <summary>
        /// A view over CameraControls with the same shape as GameControlsActions, holding only the
        /// owning instance.
        /// </summary>
        public struct CameraControlsActions
        {
            /// <summary>
            /// Null only in a default-constructed view, where every member throws; the
            /// CameraControls property always supplies it.
            /// </summary>
            private InputActions m_Wrapper;

            public CameraControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// CameraZoom is an Axis value, read with ReadValue&lt;float&gt;(); the wheel's scroll
            /// delta arrives here unprocessed, since the binding has no processors.
            /// </summary>
            public InputAction CameraZoom => m_Wrapper.m_CameraControls_CameraZoom;
            /// <summary>
            /// CameraZoomUp and CameraZoomDown are Buttons, each with two keys that act alike.
            /// </summary>
            public InputAction CameraZoomUp => m_Wrapper.m_CameraControls_CameraZoomUp;
            public InputAction CameraZoomDown => m_Wrapper.m_CameraControls_CameraZoomDown;
            /// <summary>
            /// Read with ReadValue&lt;Vector2&gt;(). The keyboard composites keep each component
            /// between -1 and 1.
            /// </summary>
            public InputAction CameraMove => m_Wrapper.m_CameraControls_CameraMove;
            /// <summary>
            /// A Button, performed through MultiTap on the primary touch press.
            /// </summary>
            public InputAction DoubleTap => m_Wrapper.m_CameraControls_DoubleTap;

            /// <summary>
            /// Reflects only the CameraControls map.
            /// </summary>
            public bool enabled => Get().enabled;

            public InputActionMap Get()
            {
                return m_Wrapper.m_CameraControls;
            }

            /// <summary>
            /// Enables camera input without touching the other maps.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Yields the underlying CameraControls map.
            /// </summary>
            public static implicit operator InputActionMap(CameraControlsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// A new view per read, wrapping this instance.
        /// </summary>
        public CameraControlsActions CameraControls => new CameraControlsActions(this);

        private readonly InputActionMap m_TimeControls;
        private readonly InputAction m_TimeControls_TimeZeroToggle;
        private readonly InputAction m_TimeControls_TimeNormal;
        private readonly InputAction m_TimeControls_Time5;
        private readonly InputAction m_TimeControls_Time15;
        private readonly InputAction m_TimeControls_Time25;

        /// <summary>
        /// A view over TimeControls: five Button actions, each with one key.
        /// </summary>
        public struct TimeControlsActions
        {
            /// <summary>
            /// Null only in a default-constructed view.
            /// </summary>
            private InputActions m_Wrapper;

            public TimeControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// Each is a Button; IsPressed, WasPressedThisFrame or the performed callback read it.
            /// </summary>
            public InputAction TimeZeroToggle => m_Wrapper.m_TimeControls_TimeZeroToggle;
            public InputAction TimeNormal => m_Wrapper.m_TimeControls_TimeNormal;
            public InputAction Time5 => m_Wrapper.m_TimeControls_Time5;
            public InputAction Time15 => m_Wrapper.m_TimeControls_Time15;
            public InputAction Time25 => m_Wrapper.m_TimeControls_Time25;

            public bool enabled => Get().enabled;

            public InputActionMap Get()
            {
                return m_Wrapper.m_TimeControls;
            }

            /// <summary>
            /// Enables only the time keys; space and the digits stay silent while this map is
            /// disabled.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Yields the TimeControls map.
            /// </summary>
            public static implicit operator InputActionMap(TimeControlsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// A new view per read, wrapping this instance.
        /// </summary>
        public TimeControlsActions TimeControls => new TimeControlsActions(this);

        private readonly InputActionMap m_BuildControls;
        private readonly InputAction m_BuildControls_IncreaseSize;
        private readonly InputAction m_BuildControls_DecreaseSize;
        private readonly InputAction m_BuildControls_AlignToGridModifier;

        /// <summary>
        /// A view over BuildControls, whose three Buttons use the bracket keys and Control.
        /// </summary>
        public struct BuildControlsActions
        {
            /// <summary>
            /// Null only in a default-constructed view.
            /// </summary>
            private InputActions m_Wrapper;

            public BuildControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// The two size actions are Buttons on the bracket keys.
            /// </summary>
            public InputAction IncreaseSize => m_Wrapper.m_BuildControls_IncreaseSize;
            public InputAction DecreaseSize => m_Wrapper.m_BuildControls_DecreaseSize;
            /// <summary>
            /// A Button on Control, so it stays pressed for as long as either Control key is held.
            /// </summary>
            public InputAction AlignToGridModifier => m_Wrapper.m_BuildControls_AlignToGridModifier;

            public bool enabled => Get().enabled;

            public InputActionMap Get()
            {
                return m_Wrapper.m_BuildControls;
            }

            /// <summary>
            /// Enables the build keys; Control then also presses AlignToGridModifier whenever
            /// ActionModifier sees it.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Yields the BuildControls map.
            /// </summary>
            public static implicit operator InputActionMap(BuildControlsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// A new view per read, wrapping this instance.
        /// </summary>
        public BuildControlsActions BuildControls => new BuildControlsActions(this);

        private readonly InputActionMap m_Modifiers;
        private readonly InputAction m_Modifiers_PrecisionToolModifier;
        private readonly InputAction m_Modifiers_PerpetualRouteModifier;
        private readonly InputAction m_Modifiers_ActionModifier;

        /// <summary>
        /// A view over Modifiers: three Buttons on Alt, Shift and Control.
        /// </summary>
        public struct ModifiersActions
        {
            /// <summary>
            /// Null only in a default-constructed view.
            /// </summary>
            private InputActions m_Wrapper;

            public ModifiersActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// Each modifier is a Button that stays pressed while its key is held.
            /// </summary>
            public InputAction PrecisionToolModifier => m_Wrapper.m_Modifiers_PrecisionToolModifier;
            public InputAction PerpetualRouteModifier => m_Wrapper.m_Modifiers_PerpetualRouteModifier;
            public InputAction ActionModifier => m_Wrapper.m_Modifiers_ActionModifier;

            public bool enabled => Get().enabled;

            public InputActionMap Get()
            {
                return m_Wrapper.m_Modifiers;
            }

            /// <summary>
            /// Enables only the modifier keys, independent of the maps that share Control.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Yields the Modifiers map.
            /// </summary>
            public static implicit operator InputActionMap(ModifiersActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// A new view per read, wrapping this instance.
        /// </summary>
        public ModifiersActions Modifiers => new ModifiersActions(this);

        private readonly InputActionMap m_UiControls;
        private readonly InputAction m_UiControls_ClosePanel;
        private readonly InputAction m_UiControls_ResetUIScale;
        private readonly InputAction m_UiControls_OpenSteamPage;
        private readonly InputAction m_UiControls_SwitchLanguage;
        private readonly InputAction m_UiControls_HideUi;
        private readonly InputAction m_UiControls_HideBottomUi;
        private readonly InputAction m_UiControls_ShowDebugPanel;

        /// <summary>
        /// A view over UiControls, the map with the Escape, function-key and Control-combination
        /// actions.
        /// </summary>
        public struct UiControlsActions
        {
            /// <summary>
            /// Null only in a default-constructed view.
            /// </summary>
            private InputActions m_Wrapper;

            public UiControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            /// <summary>
            /// ClosePanel is a plain Button on Escape.
            /// </summary>
            public InputAction ClosePanel => m_Wrapper.m_UiControls_ClosePanel;
            /// <summary>
            /// ResetUIScale and SwitchLanguage come from OneModifier composites, so they trigger
            /// only while Control is held.
            /// </summary>
            public InputAction ResetUIScale => m_Wrapper.m_UiControls_ResetUIScale;
            public InputAction OpenSteamPage => m_Wrapper.m_UiControls_OpenSteamPage;
            public InputAction SwitchLanguage => m_Wrapper.m_UiControls_SwitchLanguage;
            /// <summary>
            /// HideUi and HideBottomUi are Buttons on F1 and F2.
            /// </summary>
            public InputAction HideUi => m_Wrapper.m_UiControls_HideUi;
            public InputAction HideBottomUi => m_Wrapper.m_UiControls_HideBottomUi;
            /// <summary>
            /// A Button on the backquote key.
            /// </summary>
            public InputAction ShowDebugPanel => m_Wrapper.m_UiControls_ShowDebugPanel;

            public bool enabled => Get().enabled;

            public InputActionMap Get()
            {
                return m_Wrapper.m_UiControls;
            }

            /// <summary>
            /// Enables only the UI keys; Escape and the Control combinations stay silent while this
            /// map is disabled.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Yields the UiControls map.
            /// </summary>
            public static implicit operator InputActionMap(UiControlsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// A new view per read, wrapping this instance.
        /// </summary>
        public UiControlsActions UiControls => new UiControlsActions(this);

        private readonly InputActionMap m_UIEvents;

        /// <summary>
        /// A view over UIEvents; unlike the other views, it exposes no action properties, only the
        /// map and its state.
        /// </summary>
        public struct UIEventsActions
        {
            /// <summary>
            /// Null only in a default-constructed view.
            /// </summary>
            private InputActions m_Wrapper;

            public UIEventsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public bool enabled => Get().enabled;

            public InputActionMap Get()
            {
                return m_Wrapper.m_UIEvents;
            }

            /// <summary>
            /// Enables the UIEvents map, as the instance-wide Enable also does.
            /// </summary>
            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            /// <summary>
            /// Yields the UIEvents map.
            /// </summary>
            public static implicit operator InputActionMap(UIEventsActions set)
            {
                return set.Get();
            }
        }

        /// <summary>
        /// A new view per read, wrapping this instance.
        /// </summary>
        public UIEventsActions UIEvents => new UIEventsActions(this);
    }
}
