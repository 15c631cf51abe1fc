/*
 * Holds a scene graph of named nodes. Update runs each node's animators, computes the node's world
 * matrix from its parent's, then recurses into the children. Render recurses depth-first through
 * enabled nodes. Subclasses hook in through the pre- and post-children virtuals, and ObjectNode
 * uses RenderPreChildren to pass projection, view and world matrices, light data and material
 * parameters to its model before drawing it.
 */
using System.Collections.Generic;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy
{
public class SceneNode
{
	public string name;
	public bool enabled = true;
	public bool visible = true;

	public Dictionary<string, SceneNode> children = new Dictionary<string, SceneNode>();
	public RenderContext rendercontext;
	public SceneNode parent;

	public mat4 amatrix = mat4.identity();
	public mat4 mmatrix = mat4.identity();

	public vec4 pos = vec4.zero();
	public vec4 rot = vec4.zero();
	public double scale = 1.0;

	public List<Animator> animators = new List<Animator>();
	
	public bool has_poses = false;

	public void Update(double dt)
	{
		var p = pos;
		var r = rot;
		var s = scale;

		foreach (Animator anim in animators)
		{
			anim.Update(dt);
			anim.Apply(this);
		}
		
		// The local transform is amatrix times the pos/rot/scale transform; the parent's mmatrix
		// is already current because a parent updates before its children.
		mat4 n = amatrix * mat4.object2world(pos.x, pos.y, pos.z, rot.x, rot.y, rot.z, (float)scale);
    
		if (parent != null)
			mmatrix = parent.mmatrix * n;
		else
			mmatrix = n;
						
		UpdatePreChildren();

		foreach (KeyValuePair<string, SceneNode> child in children)
			child.Value.Update(dt);

		UpdatePostChildren();
		
		// Reassigns pos, rot and scale to their values on entry, so animators that replace them
		// shape only this call's matrices and do not accumulate across updates.
		pos = p;
		rot = r;
		scale = s;
	}

	public void Render()
	{
		// A disabled node skips its whole subtree; only ObjectNode checks visible, so an invisible
		// node's children still render.
		if (enabled)
		{
			RenderPreChildren();

			foreach (KeyValuePair<string, SceneNode> child in children)
				child.Value.Render();

			RenderPostChildren();
		}
	}

	// Manage Children
	public void AddChild(SceneNode node)
	{
		// Children are keyed by name, so adding a second node with the same name replaces the
		// first, and RemoveChild drops whichever node holds that name.
		children[node.name] = node;
	}

	public void RemoveChild(SceneNode node)
	{
		children.Remove(node.name);
	}

	// Animators
	public void AddAnimator(Animator animator)
	{
		animators.Add(animator);
	}

	public void RemoveAllAnimators()
	{
		animators.Clear();
	}

	public virtual void UpdatePreChildren()
	{
	}

	public virtual void UpdatePostChildren()
	{
	}

	public virtual void RenderPreChildren()
	{
	}

	public virtual void RenderPostChildren()
	{
	}
}

public class LightNode : SceneNode
{
	public int type;
	public float lin_falloff;
	public float quad_falloff;
	public vec4 color;
}

public class ObjectNode : SceneNode
{
	public Model model;

	public vec4 color;
	public vec4 ambient;
	public vec4 specular;
  
	public vec4 reflection;
	public float shadow;
  
	public string texture;

	public string obj_name;
	public string tex_name;

	public override void RenderPreChildren()
	{
		if (visible)
		{
			model.setMatrix(0, rendercontext.pmatrix);
			model.setMatrix(1, rendercontext.vmatrix);
			model.setMatrix(2, mmatrix);

			foreach (KeyValuePair<string, LightNode> light_p in rendercontext.sceneroot.lights)
			{
				LightNode light = light_p.Value;
				if (light.type == 1)
				{
					float[] l_pos = light.mmatrix.asArray();

					// Each type-1 light writes slots 3, 5 and 6, so with several such lights the
					// model renders with the last one enumerated.
					mat4 iparams = mat4.load(
						l_pos[12], light.color.x * color.x, light.color.x * specular.x, ambient.x,
						l_pos[13], light.color.y * color.y, light.color.y * specular.y, ambient.y,
						l_pos[14], light.color.z * color.z, light.color.z * specular.z, ambient.z,
						1.0f, light.color.w * color.w, specular.w, ambient.w
					);
					model.setMatrixIfExists(3, iparams);

					model.setParamIfExists(5, light.lin_falloff);
					model.setParamIfExists(6, light.quad_falloff);
				}
			}

			model.setParam(0, reflection.x);
			model.setParam(1, reflection.y);
			model.setParam(2, reflection.z);
			model.setParam(3, reflection.w);
			model.setParam(4, shadow);

			if (rendercontext.shaderoverride != null)
			{
				var s = model.shader;
				model.shader = rendercontext.shaderoverride;
				model.render();
				model.shader = s;
			}
			else
			{
				model.render();
			}
		}
	}
}
}
