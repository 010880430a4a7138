/*
 * Builds, on demand, a text report of sorting layers and orders for the renderers, canvases and UI
 * images on this object and its children, for viewing in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Quavarel
{
	public class LayerDebugger : KoBaseMonoBehaviour 
	{
		public bool updateReport = false;
		public List<string> layerReport = new List<string>();

		void Update()
		{
			if(updateReport)
			{
				// The flag is cleared at once so each request rebuilds the report a single time,
				// and the previous lines are dropped before the new ones are added.
				updateReport = false;
				layerReport.Clear();
				var renderers = GetComponentsInChildren<Renderer>();
				if(renderers.Length > 0)
				{
					for(int i=0; i<renderers.Length; i++)
					{
						Renderer r = renderers[i];
						layerReport.Add( string.Format("Renderer {0} on layer {1}, {2}", r.name, r.sortingLayerName, r.sortingOrder) );
					}
				}
				else
				{
					layerReport.Add("No Renderer's");
				}

				var canvases = GetComponentsInChildren<Canvas>();
				if(canvases.Length > 0)
				{
					for(int i=0; i<canvases.Length; i++)
					{
						Canvas c = canvases[i];
						layerReport.Add( string.Format("Canvas {0} on layer {1}, {2}", c.name, c.sortingLayerName, c.sortingOrder) );
					}
				}
				else
				{
					layerReport.Add("No Canvas's");
				}

				var images = GetComponentsInChildren<Image>();
				if(images.Length > 0)
				{
					for(int i=0; i<images.Length; i++)
					{
						Image im = images[i];
						// Images report the sorting layer and order of the canvas they render on
						// rather than values of their own.
						layerReport.Add( string.Format("Image {0} on canvas {1} on layer {2}, {3}", im.name, im.canvas.name, im.canvas.sortingLayerName, im.canvas.sortingOrder) );
					}
				}
				else
				{
					layerReport.Add("No Image's");
				}

			}
		}
	}
}
