/*
 * Builds a row of clickable page indicator dots and slides a separate selection marker toward the
 * selected one. SetupIndicators creates and spaces the dots, wires hover and click colours, and
 * reports clicks to the listener. setCurrentIndex changes the selection from code without
 * notifying the listener. Update eases the marker toward selectedObject's x position each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// An indicator dot that can be adorn a view pager
public class GalleryPager : MonoBehaviour
{
	public GameObject IndicatorPrefab;
	
	private Transform selectionIndicator = null;
	private Transform selectedObject;
	private Transform highlightObject;
	private IOnIndicatorSelected OnSelectedListener;
	private float separation = 0.2f;
	private float size = 0.35f;
	private IList<GameObject> indicators = new List<GameObject>();
	public void SetupIndicators(int numIndicators, IOnIndicatorSelected listener)
	{
		OnSelectedListener = listener;

		// Dots are centred on the parent: with 3 dots the spacing is 0.55, so they sit at x -0.55,
		// 0 and 0.55.
		var spacing = size + separation;
		var distance = (numIndicators - 1) * spacing;
		var start = distance * -0.5f;

		for (int i = 0; i < numIndicators; i++)
		{
			var indicator = GameObject.Instantiate(IndicatorPrefab);
			indicator.name = "Indicator" + i;
			indicator.transform.SetParent(transform);
			indicator.transform.localScale = new Vector3(size, size, size);
			indicator.transform.localPosition = new Vector3(start + (spacing * i), 0, 0);
			indicator.transform.rotation = transform.rotation;
			if( i == 0)
			{
				selectedObject = indicator.transform;
				indicator.GetComponent<Renderer>().material.SetColor("_Color", Colors.secondaryDark); 
			}else{
				indicator.GetComponent<Renderer>().material.SetColor("_Color", Colors.secondaryLight); 
			}
		
			var et = indicator.AddComponent<EventTrigger>();
			// Layer 5 is Unity's built-in UI layer.
			indicator.layer = 5;

			var pointerEnterEntry = new EventTrigger.Entry();
			pointerEnterEntry.eventID = EventTriggerType.PointerEnter;
			pointerEnterEntry.callback.AddListener( (eventData) => { indicator.GetComponent<Renderer>().material.SetColor("_Color", Colors.secondaryDark); } );
			et.triggers.Add(pointerEnterEntry);

			var pointerExitEntry = new EventTrigger.Entry();
			pointerExitEntry.eventID = EventTriggerType.PointerExit;
			// The selected dot stays dark on exit; the click handler never darkens the new dot
			// because pointer enter already has.
			pointerExitEntry.callback.AddListener( (eventData) => { if( selectedObject != indicator.transform){indicator.GetComponent<Renderer>().material.SetColor("_Color", Colors.secondaryLight); }} );
			et.triggers.Add(pointerExitEntry);
			
			// A per-iteration copy; the for variable is shared by every closure and would read as
			// numIndicators in each handler.
			var index = i;

			var pointerClickEntry = new EventTrigger.Entry();
			pointerClickEntry.eventID = EventTriggerType.PointerClick;
			pointerClickEntry.callback.AddListener( (eventData) => { selectedObject.GetComponent<Renderer>().material.SetColor("_Color", Colors.secondaryLight);selectedObject = indicator.transform; OnSelectedListener.OnIndicatorSelected(index);} );
			et.triggers.Add(pointerClickEntry);

			indicators.Add(indicator);
		}
	}

	void Start()
	{
		selectionIndicator = this.transform.Find("view pager indicator selection");
		selectionIndicator.transform.localScale = new Vector3(size, size, size);
	}

	void Update()
	{
		try
		{
			// Closes 8×deltaTime of the gap each frame: a 0.55 gap at 60 fps shrinks by about
			// 0.073 on the first frame, then by less as it narrows.
			var diff = (selectedObject.transform.localPosition.x - selectionIndicator.localPosition.x) * Time.deltaTime * 8;
			selectionIndicator.localPosition = new Vector3(selectionIndicator.localPosition.x + diff, selectionIndicator.localPosition.y, -0.04f);
		}catch{
		return;
		}
	}

	public interface IOnIndicatorSelected
	{
		void OnIndicatorSelected(int index);
	}

	/// <summary>
	/// index must be below the number of dots set up; the listener is not called.
	/// </summary>
	internal void setCurrentIndex (int index)
	{
		selectedObject.GetComponent<Renderer>().material.SetColor("_Color", Colors.secondaryLight);
		selectedObject = indicators[index].transform;
		selectedObject.GetComponent<Renderer>().material.SetColor("_Color", Colors.secondaryDark);
	}
}
