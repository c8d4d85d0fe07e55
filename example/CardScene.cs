// The `Card` scene: one image target (the card) whose content drops in when found, an untracked showcase the
// camera glides to when lost, the scan prompt, a sprite animation, a billboard and a ground whose material switches.
using BE;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public static class CardScene
{
	public static void Build()
	{
		// Vuforia's AR camera: the rig holds the pose, the camera is its child (TouchControl zeroes its local pose).
		GameObject rig = Kit.Obj("ARCamera", null, typeof(ARCamSet));
		rig.transform.position = new Vector3(0, 10, -10);
		rig.transform.rotation = Quaternion.Euler(45, 0, 0);
		GameObject camera = Kit.Obj("Camera", rig.transform, typeof(Camera));
		camera.tag = "MainCamera";

		// The scan prompt: Main toggles the marker's parent and pulses the marker.
		GameObject prompt = Kit.UI("ScanPrompt", null);
		Transform focus = Kit.UI("Focusimage", prompt.transform, typeof(Image)).transform;
		Slider slider = Kit.UI("Slider", null, typeof(Slider)).GetComponent<Slider>();
		slider.value = 0.5f;

		// The card target; its content parent is what a drag turns.
		GameObject target = Kit.Obj("ImageTarget", null, typeof(ImageTargetBehaviour),
			typeof(JTDefaultTrackableEventHandler), typeof(WireframeTrackableEventHandler));
		Transform content = Kit.Obj("Content", target.transform).transform;
		Transform card = Kit.Obj("Imagecard", content, typeof(MeshRenderer), typeof(BoxCollider)).transform;
		GameObject scence = Kit.Obj("Scence", content);
		GameObject ground = Kit.Obj("Ground", scence.transform, typeof(MeshRenderer), typeof(BoxCollider));
		Kit.Obj("Model", scence.transform, typeof(MeshRenderer), typeof(BoxCollider), typeof(WireframeBehaviour))
			.transform.localPosition = new Vector3(0, 0.5f, 0);
		GameObject sprite = Kit.Obj("Sprite", scence.transform, typeof(SpriteRenderer), typeof(SeldadorSpriteCtrl), typeof(BEBillboard3D));
		sprite.transform.localPosition = new Vector3(1, 2, 0);
		SeldadorSpriteCtrl frames = sprite.GetComponent<SeldadorSpriteCtrl>();
		frames.time = 0.1f;
		frames.spr = new Sprite[4];
		for (int i = 0; i < frames.spr.Length; i++)
			frames.spr[i] = new Sprite { name = "frame" + i };

		// The untracked showcase and the camera pose the viewer glides to.
		Transform showcase = Kit.Obj("Showcase", null, typeof(MeshRenderer)).transform;
		showcase.position = new Vector3(0, 0, 30);
		Transform view = Kit.Obj("ShowcaseView").transform;
		view.position = new Vector3(0, 3, 26);
		view.rotation = Quaternion.LookRotation(showcase.position - view.position);

		Main main = Kit.Obj("Main", null, typeof(Main), typeof(GroundMaterial)).GetComponent<Main>();
		main.Focusimage = focus;
		main.Imagecard = card;
		main.Scence = scence;
		GroundMaterial grounds = main.GetComponent<GroundMaterial>();
		grounds.Ground = ground.GetComponent<MeshRenderer>();
		grounds.Material = new[] { new Material { name = "Grass" }, new Material { name = "Stone" } };

		TouchControl viewer = Kit.Add<TouchControl>("Viewer");
		viewer.mycamera = camera.transform;
		viewer.Imagetargetpar = content;
		viewer.Cameraposs = new[] { view };
		viewer.playerobjs = new[] { showcase };
		viewer.slide = slider;
		viewer.MinDistance = 2;
		viewer.MaxDistance = 10;
		viewer.rotateSpeed = 2;
		viewer.scallSpeed = 2;
		viewer.scalemin = 0.5f;
		viewer.scalemax = 2;
		viewer.ARscene = true;

		// The inspector's persistent calls.
		JTDefaultTrackableEventHandler relay = target.GetComponent<JTDefaultTrackableEventHandler>();
		relay.Found.AddListener(main.TrackableFound);
		relay.Found.AddListener(() => viewer.ARFoundControl(true));
		relay.Lost.AddListener(main.TrackLost);
		relay.Lost.AddListener(() => viewer.ARFoundControl(false));
	}
}
