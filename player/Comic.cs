// The intro comic's scene content. Its code and art are not in the tree: this plays a blank comic for a few seconds
// (or until "Skip" is clicked), then goes on as the game intends: on a first run (loaded alone by Bootstrap) it opens
// the main scene; replayed from the main scene (loaded additively) it closes itself.
using Catastrophe;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
	public class Comic : MonoBehaviour
	{
		public float duration = 3f;
		public Button skip;

		bool mFinished;

		void Start()
		{
			skip.onClick.AddListener(Finish);
		}

		void Update()
		{
			duration -= Time.deltaTime;
			if (duration <= 0f) Finish();
		}

		void Finish()
		{
			if (mFinished) return;
			mFinished = true;
			if (MainGameBehaviour.Exists) Destroy(gameObject);
			else SceneManager.LoadScene("main");
		}
	}
}
