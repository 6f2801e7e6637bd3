/*
 * An empty ModularPopup subclass whose behavior comes wholly from the base class.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;


public class MPLoadParty : ModularPopup {
  
}
