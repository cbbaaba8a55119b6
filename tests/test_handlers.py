import base64, json, os, re
import requests
from multiprocessing.pool import ThreadPool
from cryptography.hazmat.primitives import padding
from cryptography.hazmat.primitives.ciphers import Cipher, algorithms, modes

URL = "http://localhost:8080/"
WEB_CONFIG = os.path.join(os.path.dirname(__file__), "../src/SelraNia.Mobile.DataServices/Web.config")


def user_info(username, password):
    key = re.search(r'"ServiceUserInfoKey" value="([^"]+)"', open(WEB_CONFIG).read()).group(1)
    padder, iv = padding.PKCS7(128).padder(), os.urandom(16)
    data = padder.update(json.dumps({"Username": username, "Password": password}).encode()) + padder.finalize()
    encryptor = Cipher(algorithms.AES(base64.b64decode(key)), modes.CBC(iv)).encryptor()
    return {"ServiceUserInfo": base64.b64encode(iv + encryptor.update(data) + encryptor.finalize())}


def call(handler, headers=None, **values):
    return requests.post(URL + handler, data=values, headers=headers).json()


def test_login():
    assert call("MobileLogin.ashx", Username="anna", Password="secret") == {"PrincipalID": 1, "LoginName": "anna", "PrincipalName": "Anna Berg"}
    assert call("MobileLogin.ashx", Username="anna", Password="wrong") is None
    assert call("MobileLogin.ashx", Username="anna", Password="secret", Domain="2") is None
    assert call("MobileLogin.ashx", Username="anna", Password="secret", Domain="any")["LoginName"] == "anna"


def test_settings():
    anna = user_info("anna", "secret")
    for grouping in ([{"Name": "Sales", "Items": [1, 2]}], ["Ops"]):
        call("SaveMobileSettings.ashx", anna, Settings=json.dumps({"PrincipalID": 2, "LeftGrouping": grouping}))
        assert call("GetMobileSettings.ashx", anna, Force="true")["LeftGrouping"] == grouping
    assert call("GetMobileSettings.ashx", user_info("bob", "hunter2"))["LeftGrouping"] is None
    with ThreadPool(16) as pool:
        assert all(pool.map(lambda i: call("GetMobileSettings.ashx", anna), range(200)))


def test_send_log():
    requests.post(URL + "SendMobileLog.ashx", "proxy: started\n", headers=user_info("anna", "secret")).raise_for_status()
    assert "Subject: Dashboard log sent by: Anna Berg" in open(os.path.dirname(__file__) + "/../mail.log").read()
