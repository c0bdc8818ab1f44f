using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
/// <summary>
/// Forwards the real mouse to UI drawn into a RenderTexture. Every LateUpdate it rescales the mouse
/// position into RTT pixels, raycasts there, and sends pointer messages by SendMessageUpwards in
/// place of the EventSystem's own dispatch.
/// </summary>
public class MousePositionScaler : MonoBehaviour
{
    //RenderTexture is the RTT texture for which is rendered though a camera in the scene.
    //Canvas is the canvas to add the RTT to.
    public RenderTexture RenderTexture;
    public Canvas canvas;
    public Canvas canvasRTT;
    public Camera ScreenSpaceUICam;
    public RectTransform mouseGraphic;
    public RectTransform mouseGraphicRender;
    public RectTransform mouseGraphicRenderOffset;
    public int screenX;
    public int screenY;
    public float canvasX;
    public float canvasY;
    public float canvasRTTX;
    public float canvasRTTY;
    public float mouseScaleFactorX = 1f;
    public float mouseScaleFactorY = 1f;
    public float mouseScaleDistanceX;
    public float mouseScaleDistanceY;
    public float tempX;
    public float tempY;
    public float tempAspectRatio;
 
    PointerEventData m_PointerEventData;
    [SerializeField]
    EventSystem eventSystem;
    public int objectFoundID;
    public GameObject objectFound;
    public GameObject objectFoundClick;
    public bool clicked;
    public bool dragging;
 
    void Start()
    {
        // Takes whatever EventSystem is current at Start, so the serialized field is overwritten
        // even when it was set in the inspector.
        eventSystem = EventSystem.current;
        m_PointerEventData = new PointerEventData(eventSystem);
    }
 
    void LateUpdate()
    {
        //gets screen resolution in pixels, independant of DPI.
        screenX = Screen.width;
        screenY = Screen.height;
        //The following rectangles represent the outer bounds of the given object in pixels, independent of canvas size / ortho camera size / scale canvas scale.
        //Assuming that the object that represents the "canvas" overlaying the RTT is the same size as that of the RenderTexture, then useful information can be
        //aquired with these values, such as the actual scale factor between the RenderTexture and the screen size - See the 2 variables beginning with "tempAspectRatio" for information.
        canvasX = canvas.pixelRect.width;
        canvasY = canvas.pixelRect.height;
       canvasRTTX = canvasRTT.pixelRect.width;
        canvasRTTY = canvasRTT.pixelRect.height;
        //Both of the mouse scale factor variables represent the scale between the device resolution in pixels (screenX, screenY) and the width of the RTT setup.
        mouseScaleFactorX = canvasRTTX / screenX;
        mouseScaleFactorY = canvasRTTY / screenY;
 
        //The following is a test for getting the extra distance between the RenderTexture size and the device resolution,
        //however, this is inaccurate due to the ortho camera maintaining the aspect ratio of the RenderTexture, thus the ortho camera's left and right edges won't match up with the RTT.
        mouseScaleDistanceX = screenX - canvasRTTX;
        mouseScaleDistanceY = screenY - canvasRTTY;
 
        //These variables are used to determine if the RenderTexture / Ortho camera has been lost in translation between devices with different resolutions.
        //"tempAspectRatio" only gets based on screen size, since the RenderTexture's size is decided AFTER calculating the device resolution, so it's always gonna be correct to the device.
        tempAspectRatio = (float)screenX / screenY;
 
        //Sets the Image UI element in the scene to the mouse's position, but translates UI pixels to RTT pixel, so that you can basically have the same result with both.
        Vector3 mousePos = Input.mousePosition;
        mouseGraphicRender.transform.position = ScreenSpaceUICam.ScreenToWorldPoint(mousePos);
        mouseGraphicRenderOffset.transform.position = ScreenSpaceUICam.ScreenToWorldPoint(mousePos);
        // Scales the centred local position into RTT pixels and shifts it by half the size
        // difference. Example: local x 100, factor 0.5, distance 960 gives 50 - 240 = -190.
        tempX = mouseGraphicRender.transform.localPosition.x * mouseScaleFactorX - mouseScaleDistanceX / 2 * mouseScaleFactorX;
        tempY = mouseGraphicRender.transform.localPosition.y * mouseScaleFactorY - mouseScaleDistanceY / 2 * mouseScaleFactorY;
        // The z here is read from the world position, not the local one.
        mouseGraphicRender.transform.localPosition = new Vector3(tempX, tempY, mouseGraphicRender.transform.position.z);
        //Maths explanation: A division of 2 means a normalisation is required here due to the default anchor possition being the centre of the screen.
        m_PointerEventData.position = new Vector3(tempX + canvasRTTX / 2, tempY + canvasRTTY / 2, 0);
 
        //Raycast using the Graphics Raycaster and mouse click position
        List<RaycastResult> results = new List<RaycastResult>();
        eventSystem.RaycastAll(m_PointerEventData, results);
        //Checks if the Image has been selected
        if (results.Count > 0)
        {
            // Enter and exit messages are only sent when the top hit changes. Holding still over
            // one object sends nothing again.
            if (objectFoundID != results[0].gameObject.GetInstanceID())
            {
                Debug.Log("hitting new object: " + results[0].gameObject.name);
                if (objectFound != null)
                {
                    SendOnPointerExit(objectFound);
                }
                objectFoundID = results[0].gameObject.GetInstanceID();
                objectFound = results[0].gameObject;
                SendOnPointerEnter(objectFound);
            }
            // Dragging needs a press recorded earlier (clicked). Drag begin and each drag step go
            // to the object that was pressed.
            if (Input.GetMouseButton(0) && clicked == true)
            {
                if (dragging == false)
                {
                    SendOnPointerDragBegin(objectFoundClick);
                    dragging = true;
                }
                if (dragging == true)
                {
                    SendOnPointerDrag(objectFoundClick);
                }
            }
            // This comes after the drag block, so on the press frame itself no drag is sent.
            // Dragging starts on the next frame the button is still held.
            if (Input.GetMouseButtonDown(0))
            {
                m_PointerEventData.button = PointerEventData.InputButton.Left;
                SendOnPointerDown(objectFound);
                clicked = true;
            }
        }
        else
        {
            if (objectFound != null)
            {
                SendOnPointerExit(objectFound);
            }
            // -1 marks that nothing is hovered, so the next hit always counts as a new object.
            objectFoundID = -1;
            objectFound = null;
        }
        // Release goes to the pressed object wherever the cursor is; a press over empty space
        // recorded none, so its release sends nothing.
        if (Input.GetMouseButtonUp(0) && clicked == true)
        {
            if (dragging == true)
            {
                SendOnPointerDragEnd(objectFoundClick);
            }
            SendOnPointerUp();
        }
        // The on-screen cursor graphic follows the raw screen mouse, not the rescaled one.
        mouseGraphic.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, mouseGraphic.transform.position.z);
    }
 
    void SendOnPointerDown(GameObject gameObjectToSendFrom)
    {
        Debug.Log("Clicking " + gameObjectToSendFrom.name);
        // Remembers the pressed object, so drag and up messages go to it even after the cursor
        // moves to another object.
        objectFoundClick = gameObjectToSendFrom;
        gameObjectToSendFrom.SendMessageUpwards("OnPointerDown", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
    }
 
    void SendOnPointerDragBegin(GameObject gameObjectToSendFrom)
    {
        Debug.Log("Drag begin: " + gameObjectToSendFrom.name);
        m_PointerEventData.dragging = true;
        m_PointerEventData.pointerDrag = gameObjectToSendFrom;
        m_PointerEventData.pressPosition = m_PointerEventData.position;
        gameObjectToSendFrom.SendMessageUpwards("OnBeginDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        gameObjectToSendFrom.SendMessageUpwards("OnMouseDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
    }
    void SendOnPointerDrag(GameObject gameObjectToSendFrom)
    {
        Debug.Log("Dragging: " + gameObjectToSendFrom.name);
        gameObjectToSendFrom.SendMessageUpwards("OnDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        gameObjectToSendFrom.SendMessageUpwards("OnMouseDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
    }
    void SendOnPointerDragEnd(GameObject gameObjectToSendFrom)
    {
        Debug.Log("Drag end: " + gameObjectToSendFrom.name);
        m_PointerEventData.dragging = false;
        m_PointerEventData.pointerDrag = null;
        gameObjectToSendFrom.SendMessageUpwards("OnEndDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
    }
    void SendOnPointerUp()
    {
        Debug.Log("pointer up from: " + objectFoundClick.name);
        objectFoundClick.SendMessageUpwards("OnPointerUp", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        // Click only on a release over the pressed object, as Unity's event system sends it.
        if (objectFound == objectFoundClick)
        {
            objectFoundClick.SendMessageUpwards("OnPointerClick", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        }
        clicked = false;
        dragging = false;
    }
    void SendOnPointerOver(GameObject gameObjectToSendFrom)
    {
        Debug.Log("hovering over: " + gameObjectToSendFrom.name);
        gameObjectToSendFrom.SendMessageUpwards("OnPointerOver", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        gameObjectToSendFrom.SendMessageUpwards("OnMouseOver", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
    }
    void SendOnPointerEnter(GameObject gameObjectToSendFrom)
    {
        gameObjectToSendFrom.SendMessageUpwards("OnPointerEnter", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
    }
    void SendOnPointerExit(GameObject gameObjectToSendFrom)
    {
        gameObjectToSendFrom.SendMessageUpwards("OnPointerExit", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
    }
}
