#if UNITY_PURCHASING
using LORVIVIOLib.utility;
using LORVIVIOLib;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class ShopPanel : MonoBehaviour
    {
        public const int EXPECTED_IAP_PRODUCTS = 2;
        
        public const int SHOP_ITEM_BASIC_GEAR = 0;
        public const int SHOP_ITEM_LIEUTENANTS_GEAR = 1;
        public const int SHOP_ITEM_COMMANDERS_GEAR = 2;
        public const int SHOP_ITEM_ADVERTISEMENT_GEAR = 3;




        public Button[] BuyButtons;
        public Button ShowAd;
        public Product ProductLieutentantGear;
        public Product ProductCommandersGear;
        public GameObject Root;
        public TextMeshProUGUI SoftCurrency;
        public TextMeshProUGUI[] Prices;
        public TextMeshProUGUI StatusText;
        public GameObject WaitingPanel;
        public Image[] RetronProgressBars;
        public ObscuredInt RetronBarFillValue = 375;

        private BottomNavigation m_bottomNavigation;
        private readonly Action[] m_buttonMethodsToInit = {Button_Back};
        private readonly Vector3 m_rewardPanelPosition = new Vector3(150, 0, 0);
        private readonly Vector3 m_bottomNavigationPosition = new Vector3(600, -100, 0);

        private ShopGearReward m_showGearRewardSmall;
        private ShopGearReward m_showGearRewardBig;
        private PersistentPlayerData m_data;
        private Dictionary<GearData, int> m_rewardedGearList;
        private readonly List<GearData> m_removeList = new List<GearData>();
        private RewardedAds m_rewardedAds;

        public void UpdateShowAdButton()
        {
            if(m_rewardedAds == null)
                return;

            bool buttonActivationState = Game.Instance.Playfield.Tutorial == false && m_rewardedAds.AdsAvailable();
            ShowAd.interactable = buttonActivationState;

        }

        public void FailedToShowAd()
        {
            UpdateShowAdButton();

            StatusText.gameObject.SetActive(true);
            StatusText.color = RewardedAds.FAILED_COLOR;
            StatusText.text = RewardedAds.FAILED_TEXT;
        }
        public void SkippedAd()
        {

            UpdateShowAdButton();

            StatusText.gameObject.SetActive(true);
            StatusText.color = RewardedAds.FAILED_COLOR;
            StatusText.text = RewardedAds.SKIPPED_TEXT;
        }
        public void GiveReward()
        {
            StatusText.gameObject.SetActive(true);
            StatusText.color = RewardedAds.SUCCESS_COLOR;
            StatusText.text = RewardedAds.SUCCESS_TEXT;

            // no one wants to get tons of rares when watching an ad, right? :-(
            ShowAd.enabled = false;

            GachaManager.PointsForWatchingAd.RandomizeCryptoKey();
            m_data.PointsForPaidMode += GachaManager.PointsForWatchingAd;
            m_data.AddGachaDraws(GachaManager.SHOP_ITEM_NUM_DIAMONDS, GachaManager.AdvertisementGearGachas);
            OpenGachaDraws(SHOP_ITEM_ADVERTISEMENT_GEAR);
        }
        private void InitRewardedAds()
        {
            m_rewardedAds = GetComponent<RewardedAds>();
            m_rewardedAds.SuccessCallback = GiveReward;
            m_rewardedAds.FailedCallback = FailedToShowAd;
            m_rewardedAds.SkippedCallback = SkippedAd;
        }

        public static void Button_Back()
        {
            MasterAudio.PlaySoundAndForget("ui_button_back");
            Game.Instance.GameFsm.SetState(Game.Instance.GameFsm.GetLastState());
        }

        private void PurchaseSuccess(Product _product)
        {
            HideWaitingPanel();

            if (_product.definition.id == Constants.SHOP_PRODUCT_ID_COMMANDERS_GEAR)
            {
                m_data.AddGachaDraws(GachaManager.SHOP_ITEM_NUM, GachaManager.CommandersGearGachas);
                GachaManager.PointsForCommanderPackage.RandomizeCryptoKey();
                m_data.PointsForPaidMode += GachaManager.PointsForCommanderPackage;
                if (this.Root.gameObject.activeSelf)
                    OpenGachaDraws(SHOP_ITEM_COMMANDERS_GEAR);
            }

            else
            {
                m_data.AddGachaDraws(GachaManager.SHOP_ITEM_NUM, GachaManager.LieutenantsGearGachas);
                GachaManager.PointsForCommanderPackage.RandomizeCryptoKey();
                m_data.PointsForPaidMode += GachaManager.PointsForLieutenantsPackage;
                if (this.Root.gameObject.activeSelf)
                    OpenGachaDraws(SHOP_ITEM_LIEUTENANTS_GEAR);
            }

        }

        private void PurchaseFailure(Product _product)
        {
            HideWaitingPanel();
        }

        void Awake()
        {
            m_rewardedGearList = new Dictionary<GearData, int>();
            InAppPurchasesManager.Instance.SetActionCallbacks(PurchaseSuccess, PurchaseFailure);
        }

        void Start()
        {
            m_data = Game.Instance.Player.PersistentData;
            m_bottomNavigation = GetComponentInChildren<BottomNavigation>();
            m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
            m_bottomNavigation.transform.localPosition = m_bottomNavigationPosition;
            InitRewardedAds();
            m_bottomNavigation.ShowButtons();
            UpdateShowAdButton();
        }

        public void OnBuyGearViaAds()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            m_rewardedAds.ShowRewardedAd();
        }

        public void OnBuyGearWithSoftCurrency()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            m_data.SoftCurrency -= GachaManager.BasicGearPrice;
            SoftCurrency.text = m_data.SoftCurrency.ToString();
            BuyButtons[SHOP_ITEM_BASIC_GEAR].interactable = (int)m_data.SoftCurrency >= (int)GachaManager.BasicGearPrice;

            m_data.AddGachaDraws(GachaManager.SHOP_ITEM_SOFTCURRENCY, GachaManager.BasicGearGachas);
            OpenGachaDraws(SHOP_ITEM_BASIC_GEAR);
        }

        public void OnBuyGearWithHardCurrency(string _button)
        {
            MasterAudio.PlaySoundAndForget("ui_button");

            int payment = int.Parse(_button);
            switch (payment)
            {
                case SHOP_ITEM_LIEUTENANTS_GEAR:
                    InAppPurchasesManager.Instance.SumbitPurchase(ProductLieutentantGear);
                    break;
                case SHOP_ITEM_COMMANDERS_GEAR:
                    InAppPurchasesManager.Instance.SumbitPurchase(ProductCommandersGear);
                    break;
            }
            ShowWaitingPanel();
        }

        void OpenGachaDraws(int _shopItem)
        {
            int[] rarityCounts = new int[GearUtility.NUM_RARITIES];
            for (int i = 0; i < rarityCounts.Length; i++)
            {
                rarityCounts[i] = 0;
            }

            foreach (KeyValuePair<int, ObscuredInt> pair in m_data.GachaDraws)
            {
                int shopItem = pair.Key;
                for (int i = 0; i < (int)pair.Value; i++)
                {
                    GearData gear = shopItem < GachaManager.SHOP_ITEM_NUM_DIAMONDS ?
                        GachaManager.Instance.DrawGacha(GachaManager.SHOP_ITEM_SOFTCURRENCY, (int)GachaManager.SoftcurrencyGachaValue) :
                        GachaManager.Instance.DrawGacha(shopItem);

                    if(m_rewardedGearList.ContainsKey(gear))
                    {
                        m_rewardedGearList[gear]++;
                    }
                    else
                    {
                        m_rewardedGearList.Add(gear, 1);
                    }
                    rarityCounts[gear.Rarity]++;
                }
            }
            m_data.RemoveAllGachaDraws();
            CheckForGuaranteedRarities(_shopItem, rarityCounts);


            Root.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
            if(m_bottomNavigation)
            {
                m_bottomNavigation.HideButtons();
            }
            if (m_rewardedGearList.Count <= m_showGearRewardSmall.PanelSize)
            {
                m_showGearRewardSmall.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
                m_showGearRewardSmall.gameObject.SetActive(true);
                m_showGearRewardSmall.Init(m_rewardedGearList, OnOpeningGachasDone);
                return;
            }
            m_showGearRewardBig.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
            m_showGearRewardBig.gameObject.SetActive(true);
            m_showGearRewardBig.Init(m_rewardedGearList, OnOpeningGachasDone);
        }

        private void OnOpeningGachasDone()
        {
            m_rewardedGearList.Clear();

            Root.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
            m_bottomNavigation.ShowButtons();
            UpdateShowAdButton();
            UpdateRetronBar();
        }

        private void CheckForGuaranteedRarities(int _shopItem, int[] _rarityCounts)
        {
            int guaranteedCount = 0;
            int guaranteedRarity = 0;

            if (_shopItem == SHOP_ITEM_LIEUTENANTS_GEAR)
            {
                guaranteedRarity = GachaManager.LieutenantsRarity;
                guaranteedCount = GachaManager.LieutenantsGearMinRares;
                for (int i = guaranteedRarity; i < GearUtility.NUM_RARITIES; i++)
                {
                    guaranteedCount -= _rarityCounts[i];
                }
            }
            else if (_shopItem == SHOP_ITEM_COMMANDERS_GEAR)
            {
                guaranteedRarity = GachaManager.CommandersRarity;
                guaranteedCount = GachaManager.CommandersGearMinEpics;
                for (int i = guaranteedRarity; i < GearUtility.NUM_RARITIES; i++)
                {
                    guaranteedCount -= _rarityCounts[i];
                }
            }

            if(guaranteedCount <= 0)
                return; // no corrections needed
            // remove gacha drawn gear with too small rarity...
            int removedCount = 0;
            m_removeList.Clear();
            foreach (KeyValuePair<GearData, int> pair in m_rewardedGearList)
            {
                if (pair.Key.Rarity < guaranteedRarity)
                {
                    m_removeList.Add(pair.Key);
                    removedCount += pair.Value;
                    if (removedCount >= guaranteedCount)
                        break; // we have enough gear to remove
                }
            }
            // now remove the gear from the rewards list, that has enough here...
            int leftToRemove = guaranteedCount;
            foreach (GearData gear in m_removeList)
            {
                if (m_rewardedGearList[gear] > leftToRemove)
                {
                    m_rewardedGearList[gear] -= leftToRemove;
                }
                else
                {
                    leftToRemove -= m_rewardedGearList[gear];
                    m_rewardedGearList.Remove(gear);
                }
            }
            m_removeList.Clear();

            // now gacha the guaranteed rarity items up to the guaranteed set count
            for (int i = 0; i < guaranteedCount; i++)
            {
                GearData gear = GachaManager.Instance.DrawGachaWithGuaranteedRarity(guaranteedRarity);
                if (m_rewardedGearList.ContainsKey(gear))
                {
                    m_rewardedGearList[gear]++;
                }
                else
                {
                    m_rewardedGearList.Add(gear, 1);
                }
            }
        }

        private void SetIapProducts()
        {
            List<Product> products = InAppPurchasesManager.Instance.Products;
            if(products == null || products.Count< EXPECTED_IAP_PRODUCTS)
            {
                BuyButtons[SHOP_ITEM_LIEUTENANTS_GEAR].interactable = false;
                BuyButtons[SHOP_ITEM_COMMANDERS_GEAR].interactable = false;
                // simulate 2 $ packages here.
                Prices[SHOP_ITEM_LIEUTENANTS_GEAR].text = "$ 0.99";
                Prices[SHOP_ITEM_COMMANDERS_GEAR].text = "$ 2.99";
                return;
            }
            
            if(InAppPurchasesManager.Instance.PurchaseInProgress)
            {
                BuyButtons[SHOP_ITEM_LIEUTENANTS_GEAR].interactable = true;
                BuyButtons[SHOP_ITEM_COMMANDERS_GEAR].interactable = true;
            }

            foreach (Product product in products)
            {
                if(product.definition.id == Constants.SHOP_PRODUCT_ID_COMMANDERS_GEAR)
                {
                    ProductCommandersGear = product;
                    Prices[SHOP_ITEM_COMMANDERS_GEAR].text = product.metadata.localizedPriceString;
                }
                else
                {
                    ProductLieutentantGear = product;
                    Prices[SHOP_ITEM_LIEUTENANTS_GEAR].text = product.metadata.localizedPriceString;
                }
            }
        }

        void OnEnable()
        {
             
            HideWaitingPanel();
            UpdateRetronBar();
            if (m_bottomNavigation)
            {
                m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
                m_bottomNavigation.ShowButtons();
            }
            m_rewardedGearList.Clear();
            if (m_showGearRewardBig == null)
            {
                m_showGearRewardBig = Utils.InstantiateFromResource<ShopGearReward>(Constants.SHOP_REWARD_PREFAB_PATH_BIG, transform, "ShopGearRewardBig");
                m_showGearRewardBig.transform.ResetItemTransform();
                m_showGearRewardBig.gameObject.SetActive(false);
                m_showGearRewardBig.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }

            if (m_showGearRewardSmall == null)
            {
                m_showGearRewardSmall = Utils.InstantiateFromResource<ShopGearReward>(Constants.SHOP_REWARD_PREFAB_PATH_SMALL, transform, "ShopGearRewardSmall");
                m_showGearRewardSmall.transform.ResetItemTransform();
                m_showGearRewardSmall.gameObject.SetActive(false);
                m_showGearRewardSmall.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }

            m_data = Game.Instance.Player.PersistentData;
            StatusText.gameObject.SetActive(false);
            SoftCurrency.text = m_data.SoftCurrency.ToString();
            Prices[SHOP_ITEM_BASIC_GEAR].text = GachaManager.BasicGearPrice.ToString();
            BuyButtons[SHOP_ITEM_BASIC_GEAR].interactable = (int)m_data.SoftCurrency >= (int)GachaManager.BasicGearPrice;
            InitRewardedAds();
            SetIapProducts();
            UpdateShowAdButton();


            if (m_data == null) return;
            if (m_data.GachaDraws.Count == 0) return;

            OpenGachaDraws((m_data.GachaDraws.Count <= GachaManager.LieutenantsGearGachas) ? SHOP_ITEM_LIEUTENANTS_GEAR : SHOP_ITEM_COMMANDERS_GEAR);
        }

        private void UpdateRetronBar()
        {
            ObscuredInt points = Game.Instance.Player.PersistentData.PointsForPaidMode;
            float counter = (int)points;

            for (int i = 0; i < RetronProgressBars.Length; i++)
            {
                RetronProgressBars[i].fillAmount = 0;
                float fillValue = Mathf.Clamp01(counter / (int)RetronBarFillValue);
                counter = Mathf.Clamp(counter - (int)RetronBarFillValue, 0f, (int)GachaManager.NeededPointsForPaidMode);
                
                Tween tween = RetronProgressBars[i].DOFillAmount(fillValue, 0.5f).SetDelay(i * 0.5f + 0.5f);
                if (i == RetronProgressBars.Length - 1)
                    tween.OnComplete(RetronBarFillComplete);
            }
        }

        void RetronBarFillComplete()
        {
            int points = Game.Instance.Player.PersistentData.PointsForPaidMode;
            if (points < GachaManager.NeededPointsForPaidMode || Game.Instance.Player.PersistentData.DeveloperTransmisson)
                return;

            Game.Instance.GameFsm.SetState(Game.STATE_DEVELOPER_TRANSMISSION);
        }

        private void HideWaitingPanel()
        {
            WaitingPanel.GetComponent<CanvasGroup>().DOFade(0, 0.25f).OnComplete(() => WaitingPanel.SetActive(false));
        }

        private void ShowWaitingPanel()
        {
            WaitingPanel.SetActive(true);
            WaitingPanel.GetComponent<CanvasGroup>().alpha = 0;
            WaitingPanel.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
        }
    }
}
#endif
