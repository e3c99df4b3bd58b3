using System;
using System.Collections;
using UnityEngine;
using Battle.CellsControllers;

public class TutorialEatScene : ITutorialScene {
	public override void StartScene() {
		// Что бы не мешала кнопка дробления НЕ НАЖИМАТЬ
		InputManager.SuppressSplit.Value = true;

		TutorialFadePanel.ShowEatPanel();
		TutorialFadePanel.Instance.EatStartButtonHandler += OnEatStartButtonClick;
		TutorialFadePanel.Instance.TutorialSkipButtonHandler += OnTutorialSkipButton;
	}

	// При нажатии на кнопку старта сцены с поеданием еды
	private void OnEatStartButtonClick() {
		// Отменяем события и очищаем поле
		TutorialFadePanel.Instance.EatStartButtonHandler -= OnEatStartButtonClick;
		TutorialFadePanel.Hide();
		GameBoardTutorial.ClearScene();

		// Ставим игрока в центр поля
		GameBoardTutorial.MakeMe(50, Vector3.zero);
		// Отключаем дубль клик
		GameBoardTutorial.EnableTouchManagerDoubleClick = false;

		// Начинаем спавнить еду
		StartCoroutine(SpawnEat(()=> { }));

		// Подключаем прослушку координат джойстика
		EnableJoystickEvents(true);
		// Включаем движения игроку
		GameBoardTutorial.EnableMoving = true;
        // Both flags reset on every start, so finishing needs this run's time and mass alike.
        eatObjectMassFlag = false;
        eatObjectTimeFlag = false;

		// Отлавливаем съедания еды
		ObjectEater.Instance.EatObjectHandler += OnEatObject;

		// Обработка движения джойстиком
		joystickStartMoveFlag = false;
		// Only the first joystick move is handled; later moves would restart the timer.
		GameBoardTutorial.JoystickMoveHandler += OnJoystickMove;
	}

	// При движении пользователем
	private void OnJoystickMove() {
		// Если игрок запустил таймер начала сбора еды (стоит ставить фленок, т.к. пользователь может как угодно двигаться по джойстику
		// и таймер начнет работу каждый раз как только он бросит и подхватит джойстик)
		if(!joystickStartMoveFlag) {
			joystickStartMoveFlag = true;
			StartCoroutine(WaitEatTimeout());
			// Обработанна первая попытка сдвига - выключаем прослушку дождаясь следующих этапов путем ивентов
			GameBoardTutorial.JoystickMoveHandler -= OnJoystickMove;
		}
	}

	// Ждем определенное кол-во секунд на сбор еды
	private IEnumerator WaitEatTimeout() {
		// The step ends only after 3.5 seconds from the first move and the mass reaching 100,
		// whichever comes last.
		yield return new WaitForSeconds(3.5f);
        eatObjectTimeFlag = true;
        CheckEatFinish();
	}

	// Отлавливаем момент поедания еды для определения достигла ли масса необходимой
	private void OnEatObject(ICell cell, object food) {
		GameBoardTutorial.Me.RefreshRadius();
		var mass = (int) GameBoardTutorial.Me.Mass;
		// 100 is the target mass, from the starting mass of 50 set in OnEatStartButtonClick.
		var meMassFullFlag = mass >= 100;

		// проверяем закончен ли этап почудания еды
		if (meMassFullFlag && !eatObjectMassFlag) {
            eatObjectMassFlag = true;
            CheckEatFinish();
		}
	}

    private void CheckEatFinish() {
        if (eatObjectMassFlag && eatObjectTimeFlag) {
            // Отключаем прослушку
            ObjectEater.Instance.EatObjectHandler -= OnEatObject;

            // Отключаем прослушку координат джойстика
            EnableJoystickEvents(false);
            JoystickReset();
            TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
            FinishCallback(true);
        }
    }

	// Спавним случайно в кругу
	private IEnumerator SpawnEat(Action callback) {
		GameBoardTutorial.Me.RefreshRadius();
		const int packCount = 10;
		const int count = 10;

		// Ten bursts of ten pellets, 0.1 seconds apart, 100 food in about one second.
		for (var j = 0; j < packCount; j++) {
			for (var i = 0; i < count; i++) {
				var center = (Vector2)GameBoardTutorial.Me.MassCenter();
				var vec = new Vector2(0, 1).Rotate(UnityEngine.Random.value*360);
				// Food lands on a ring 2.5 radii out plus up to 80 units, so the player has to
				// move to eat it.
				GameBoardTutorial.MakeFood(center + vec * (GameBoardTutorial.Me.MaxRadius*2.5f + (UnityEngine.Random.value*80)));
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	// Отмена туториала по нажатию на кнопку
	private bool eatObjectMassFlag = false;       // Флажок завершенности процесия поедания еды регистрируемого изменением массы
    private bool eatObjectTimeFlag = false;       // Флажок завершенности процесия поедания еды регистрируемого изменением таймера
    private bool joystickStartMoveFlag = false;	  // Флажок начала работы таймера обработки поедания еды (т.к. сам таймер по flee рестартует постоянно как только джойстик бросают и хватают)
	private void OnTutorialSkipButton() {
		// Отменяем прослушивание efx (на всякий случай)
		TutorialFadePanel.Instance.TutorialSkipButtonHandler -= OnTutorialSkipButton;
		TutorialFadePanel.Instance.EatStartButtonHandler -= OnEatStartButtonClick;
		ObjectEater.Instance.EatObjectHandler -= OnEatObject;
		// All handlers are removed, whichever stage the skip happens at.
		GameBoardTutorial.JoystickMoveHandler -= OnJoystickMove;
		Skip();
	}
}
