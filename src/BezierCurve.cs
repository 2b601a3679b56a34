using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Bézier curve whose control points are the nodes; dimensions is the number of components of
/// a node, not the degree.
/// </summary>
public class BezierCurve {

	private int dimensions;
	private List<BezierNode> nodes;

	public BezierCurve(int dimensions, List<BezierNode> nodes) {
		this.dimensions = dimensions;
		this.nodes = nodes;
	}

	// De Casteljau: lerp neighbouring points at t until one is left.
	public BezierNode Get(float t) {
		float[][] points = new float[nodes.Count][];
		for (int i = 0; i < points.Length; i++) {
			points[i] = (float[])nodes[i].components.Clone();
		}
		for (int n = points.Length - 1; n > 0; n--) {
			for (int i = 0; i < n; i++) {
				for (int d = 0; d < dimensions; d++) {
					points[i][d] += (points[i + 1][d] - points[i][d]) * t;
				}
			}
		}
		return new BezierNode(points[0]);
	}
}
